namespace Power_BI_Helper_Application
{
    /// <summary>
    /// An entry of a combo box: Text is shown, Value is what the entry stands for.
    /// </summary>
    public class ComboboxItem
    {
        public string Text { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
