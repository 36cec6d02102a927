/*
 * Shows a prompt dialog that builds one labelled text or password box per PrintItem and lets
 * callers read or write each box by the item's Id. The constructor sets the title, renders the
 * optional bitmap and message, builds the prompt controls through the PromptFields setter, then
 * attaches to the parent window. Every rebuild clears the panel and replaces the Id-to-control
 * map, so the map always matches the controls on screen. Accept and Cancel set DialogResult before
 * closing, and the system menu is stripped once the native window exists.
 */
namespace MivaDex.TaldaVio {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Imaging;
    using System.Windows.Interop;
    
    
    /// <summary>
    /// EnterTextWindow
    /// </summary>
    internal partial class EnterTextWindow : System.Windows.Window {
        private System.Windows.Window _window;
        private System.Collections.Generic.List<PrintItem> _props;
        /// <summary>
        /// Maps each PrintItem Id to its TextBox or PasswordBox; each BuildPrompts call replaces it
        /// whole, so it holds only the current controls.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, object> _inputs;
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Win32 window-style bit for the system menu; clearing it removes the title bar's menu and
        /// close button.
        /// </summary>
        private const int WS_SYSMENU = 524288;

        [DllImport("user32.dll", EntryPoint = "GetWindowLong")]
        private static extern int GetWindowLong(IntPtr hWnd, int index);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong")]
        private static extern int SetWindowLong(IntPtr hWnd, int index, int value);

        public System.Windows.Window ParentWindow {
            get {
                return _window;
            }
            set {
                _window = value;
                // Assigning the parent also tries to make it the Owner, which only happens once
                // the parent has been laid out.
                AttachToParent(value);
            }
        }

        public System.Collections.Generic.List<PrintItem> PromptFields {
            get {
                return _props;
            }
            set {
                _props = value;
                // Setting the list rebuilds every prompt control, discarding any text typed into
                // the previous ones.
                BuildPrompts(value.ToArray());
            }
        }

        private System.Collections.Generic.Dictionary<int, object> Inputs {
            get {
                return _inputs;
            }
            set {
                _inputs = value;
            }
        }

        public EnterTextWindow(string title, string message, PrintItem[] prompts, System.Drawing.Bitmap image, System.Windows.Window parent) {
            InitializeComponent();
            Title = title;
            SetMessage(image, message);
            PromptFields = new List<PrintItem>(prompts);
            ParentWindow = parent;
        }

        private void SetMessage(System.Drawing.Bitmap image, string message) {
            bool hasMessage = false;
            if (image != null) {
                // The GDI+ bitmap becomes a WPF image by encoding it as PNG into memory and
                // decoding it again.
                using (Stream stream = new MemoryStream()) {
                    image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    // Save leaves the position at the end, so rewinding is needed for the decoder
                    // to read the image.
                    stream.Seek(0L, SeekOrigin.Begin);
                    // OnLoad reads the whole stream now, so the image stays valid after the using
                    // block disposes the stream.
                    DialogImage.Source = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
                // The message text is indented only when an image is shown.
                MessageTextBlock.Margin = new Thickness(10, 0, 0, 0);
                hasMessage = true;
            }
            if (message != null) {
                MessageTextBlock.Text = message;
                hasMessage = true;
            }
            // The top margin is added only when there is an image or text, so an empty message
            // area takes no extra space.
            if (hasMessage) {
                MessageStackPanel.Margin = new Thickness(0, 20, 0, 0);
            }
        }

        /// <summary>
        /// Returns the Text or Password of the control for the given Id, or null when the Id is
        /// unknown.
        /// </summary>
        public string ReadInput(int id) {
            object input = GetInput(id);
            if (input == null) {
                return null;
            }
            string text = null;
            if (input is TextBox) {
                text = ((TextBox)input).Text;
            } else if (input is PasswordBox) {
                text = ((PasswordBox)input).Password;
            }
            return text;
        }

        /// <summary>
        /// Unknown Ids are ignored without error; for example, writing to Id 5 when only Ids 1 and
        /// 2 exist does nothing.
        /// </summary>
        public void WriteInput(int id, string text) {
            object input = GetInput(id);
            if (input == null) {
                return;
            }
            if (input is TextBox) {
                ((TextBox)input).Text = text;
                return;
            }
            if (input is PasswordBox) {
                ((PasswordBox)input).Password = text;
            }
        }

        public void AddPrompt(PrintItem item) {
            // With no list yet, the setter first builds an empty panel; the full rebuild below
            // then creates all controls anew, so earlier input is lost.
            if (PromptFields == null) {
                PromptFields = new List<PrintItem>();
            }
            PromptFields.Add(item);
            BuildPrompts(PromptFields.ToArray());
        }

        private object GetInput(int id) {
            if (Inputs != null && Inputs.ContainsKey(id)) {
                return Inputs[id];
            }
            return null;
        }

        private void AttachToParent(System.Windows.Window parent) {
            // A zero ActualHeight means the parent has not been rendered; then Owner stays unset
            // and the default startup location applies.
            if (parent == null || parent.ActualHeight == 0) {
                return;
            }
            Owner = parent;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void BuildPrompts(PrintItem[] items) {
            if (PromptFields == null) {
                return;
            }
            // Clearing the panel and the map together keeps each Id pointing at a control that is
            // actually displayed.
            EnterTextStackPanel.Children.RemoveRange(0, EnterTextStackPanel.Children.Count);
            Inputs = new Dictionary<int, object>();
            foreach (PrintItem item in items) {
                Label titleLabel = new Label();
                titleLabel.Content = item.Title;
                titleLabel.FontSize = 15;
                EnterTextStackPanel.Children.Add(titleLabel);

                object input = null;
                if (item.IsPassword) {
                    PasswordBox passwordBox = new PasswordBox();
                    passwordBox.Width = 300;
                    passwordBox.Margin = new Thickness(0, 0, 0, 10);
                    EnterTextStackPanel.Children.Add(passwordBox);
                    input = passwordBox;
                } else {
                    TextBox textBox = new TextBox();
                    textBox.Width = 300;
                    textBox.Margin = new Thickness(0, 0, 0, 10);
                    EnterTextStackPanel.Children.Add(textBox);
                    input = textBox;
                }

                if (item.Description != null) {
                    Label descriptionLabel = new Label();
                    descriptionLabel.Content = item.Description;
                    descriptionLabel.FontSize = 15;
                    descriptionLabel.Foreground = new SolidColorBrush(Colors.Red);
                    EnterTextStackPanel.Children.Add(descriptionLabel);
                }

                // Dictionary.Add throws ArgumentException on a repeated Id, so every item needs a
                // distinct Id.
                Inputs.Add(item.Id, input);
            }
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e) {
            // The caller's ShowDialog returns this value; the entered fields are then read through
            // ReadInput.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e) {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The native handle exists only from this point, so the style change cannot be made in the
        /// constructor.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e) {
            base.OnSourceInitialized(e);
            IntPtr handle = new WindowInteropHelper(this).Handle;
            int style = GetWindowLong(handle, GWL_STYLE);
            // Clearing WS_SYSMENU hides the system menu and its close button from the title bar.
            style &= ~WS_SYSMENU;
            SetWindowLong(handle, GWL_STYLE, style);
        }
    }
}
