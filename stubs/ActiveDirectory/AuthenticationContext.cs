// Stand-in for the Azure AD sign-in library (ADAL, Microsoft.IdentityModel.Clients.ActiveDirectory),
// whose real sign-in needs Azure AD and an embedded Internet Explorer. AcquireTokenAsync shows a
// plain sign-in dialog that asks for the account. The token is base64 of "account|random", which the
// Power BI service stand-in (stubs/service.py) reads to know the caller.
using System;
using System.Drawing;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    /// <summary>When the sign-in dialog is shown (the stand-in always shows it).</summary>
    public enum PromptBehavior
    {
        Auto,
        Always,
        Never,
        RefreshSession,
        SelectAccount
    }

    public interface IPlatformParameters
    {
    }

    public class PlatformParameters : IPlatformParameters
    {
        public PlatformParameters(PromptBehavior promptBehavior)
        {
            PromptBehavior = promptBehavior;
        }

        public PromptBehavior PromptBehavior { get; private set; }
    }

    /// <summary>The signed-in account.</summary>
    public class UserInfo
    {
        public string DisplayableId { get; set; }
    }

    public class AuthenticationResult
    {
        public string AccessTokenType { get; set; }
        public string AccessToken { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
        public UserInfo UserInfo { get; set; }
    }

    /// <summary>A failed sign-in; ErrorCode "authentication_canceled" when the user cancels.</summary>
    public class AdalException : Exception
    {
        public AdalException(string errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }

    public class AuthenticationContext
    {
        public AuthenticationContext(string authority)
        {
            Authority = authority;
        }

        public string Authority { get; private set; }

        /// <summary>
        /// Shows the sign-in dialog on the calling (UI) thread. OK gives a token for the account
        /// typed in; Cancel or closing the dialog fails with "User canceled authentication.".
        /// </summary>
        public Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, Uri redirectUri, IPlatformParameters parameters)
        {
            TaskCompletionSource<AuthenticationResult> result = new TaskCompletionSource<AuthenticationResult>();
            string account = AskAccount();
            if (string.IsNullOrEmpty(account))
            {
                result.SetException(new AdalException("authentication_canceled", "User canceled authentication."));
                return result.Task;
            }
            byte[] random = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(random);
            }
            string token = Convert.ToBase64String(Encoding.UTF8.GetBytes(account + "|" + BitConverter.ToString(random).Replace("-", "")));
            result.SetResult(new AuthenticationResult
            {
                AccessTokenType = "Bearer",
                AccessToken = token,
                ExpiresOn = DateTimeOffset.UtcNow.AddHours(1),
                UserInfo = new UserInfo { DisplayableId = account }
            });
            return result.Task;
        }

        /// <summary>The account typed in, or null when the dialog is cancelled.</summary>
        private static string AskAccount()
        {
            using (Form form = new Form())
            {
                form.Text = "Sign in";
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterScreen;
                form.MinimizeBox = form.MaximizeBox = false;
                form.ClientSize = new Size(320, 110);
                Label label = new Label { Text = "Account (e-mail address):", Location = new Point(12, 12), AutoSize = true };
                TextBox txtAccount = new TextBox { Name = "txtAccount", Location = new Point(12, 36), Width = 296 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(152, 72), Enabled = false };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(233, 72) };
                txtAccount.TextChanged += (s, e) => ok.Enabled = txtAccount.Text.Trim().Length > 0;
                form.Controls.AddRange(new Control[] { label, txtAccount, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                return form.ShowDialog() == DialogResult.OK ? txtAccount.Text.Trim() : null;
            }
        }
    }
}
