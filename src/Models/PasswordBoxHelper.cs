/*
 * Exposes a PasswordBox's password as a two-way bindable SecureString attached property. When the
 * bound value changes, OnSecurePasswordChanged writes the plain text into the box; when the user
 * types, Box_PasswordChanged copies the box's SecureString back into the property.
 * Box_PasswordChanged is attached only inside OnSecurePasswordChanged, so a box starts mirroring
 * its typing once the property first changes from its null default.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace pelvaZa.Models
{
    public static class PasswordBoxHelper
    {
        public static readonly DependencyProperty SecurePasswordProperty =
            DependencyProperty.RegisterAttached("SecurePassword", typeof(SecureString), typeof(PasswordBoxHelper),
            new FrameworkPropertyMetadata((SecureString)null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSecurePasswordChanged));

        public static SecureString GetSecurePassword(PasswordBox box)
        {
            return (SecureString)box.GetValue(SecurePasswordProperty);
        }

        public static void SetSecurePassword(PasswordBox box, SecureString value)
        {
            box.SetValue(SecurePasswordProperty, value);
        }

        private static void OnSecurePasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox password = d as PasswordBox;
            if (password == null)
                return;

            // Removing the handler first means repeated changes never stack duplicate
            // subscriptions, and setting Password below does not loop back into SetSecurePassword.
            password.PasswordChanged -= Box_PasswordChanged;
            // new value password to box
            // The box already holds the text when the change came from its own typing; writing it
            // again would move the caret.
            string newPassword = PasswordBoxHelper.ConvertToUnsecureString(e.NewValue as SecureString);
            if (password.Password != newPassword)
                password.Password = newPassword;

            password.PasswordChanged += Box_PasswordChanged;
        }

        private static void Box_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox password = sender as PasswordBox;
            if (password == null)
                return;

            // Copies the box's SecureString into the bound property, which re-enters
            // OnSecurePasswordChanged; the box keeps its text there.
            SetSecurePassword(password, password.SecurePassword);
        }

        /// <summary>
        /// Copies the secret into an unmanaged buffer to build the string, and the finally block
        /// zeroes and frees that buffer; a null input gives an empty string.
        /// </summary>
        private static string ConvertToUnsecureString(SecureString securePassword)
        {
            if (securePassword == null)
                return string.Empty;

            System.IntPtr unmanagedString = System.IntPtr.Zero;
            try
            {
                unmanagedString = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return System.Runtime.InteropServices.Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }
    }
}
