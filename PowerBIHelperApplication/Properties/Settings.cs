using System.ComponentModel;
using System.Configuration;

namespace Power_BI_Helper_Application.Properties
{
    internal sealed partial class Settings
    {
        public Settings()
        {
            SettingsSaving += Settings_SettingsSaving;
        }

        /// <summary>
        /// Mono writes a user setting that still holds its default as an empty value, which is
        /// read back as an empty string at the next start; a value set to itself is written as it is.
        /// </summary>
        private void Settings_SettingsSaving(object sender, CancelEventArgs e)
        {
            foreach (SettingsPropertyValue value in PropertyValues)
            {
                if (value.UsingDefaultValue && value.Property.Attributes[typeof(UserScopedSettingAttribute)] != null)
                {
                    value.PropertyValue = value.PropertyValue;
                }
            }
        }
    }
}
