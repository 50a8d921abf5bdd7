/*
 * Stand-in for the toast API of Microsoft.Toolkit.Uwp.Notifications (no net10.0 build of it shows
 * toasts): only the members the program calls. Show writes the toast's texts, buttons and
 * arguments as one line to the file named by CYVITRA_TOAST_LOG, or to standard error when unset.
 * No toast is shown, so OnActivated is never raised.
 */
using System.Text;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public class ToastArguments
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Reads "key=value;key=value", the form the builders write.
        /// </summary>
        public static ToastArguments Parse(string text)
        {
            ToastArguments arguments = new ToastArguments();
            foreach (string pair in (text ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int index = pair.IndexOf('=');
                arguments.values[index < 0 ? pair : pair.Substring(0, index)] = index < 0 ? "" : pair.Substring(index + 1);
            }
            return arguments;
        }

        public string Get(string key) => values.TryGetValue(key, out string value) ? value : null;

        internal void Add(string key, string value) => values[key] = value;

        public override string ToString() => string.Join(";", values.Select(pair => pair.Key + "=" + pair.Value));
    }

    public class ToastButton
    {
        internal string Content;

        internal ToastArguments Arguments = new ToastArguments();

        public ToastButton SetContent(string content)
        {
            Content = content;
            return this;
        }

        public ToastButton AddArgument(string key, string value)
        {
            Arguments.Add(key, value);
            return this;
        }

        public ToastButton SetBackgroundActivation() => this;
    }

    public class ToastContentBuilder
    {
        private readonly ToastArguments arguments = new ToastArguments();

        private readonly List<string> texts = new List<string>();

        private readonly List<ToastButton> buttons = new List<ToastButton>();

        public ToastContentBuilder AddArgument(string key, string value)
        {
            arguments.Add(key, value);
            return this;
        }

        public ToastContentBuilder AddText(string text, object hintStyle = null, bool? hintWrap = null, int? hintMaxLines = null, int? hintMinLines = null, object hintAlign = null, string language = null)
        {
            texts.Add(text);
            return this;
        }

        public ToastContentBuilder AddButton(ToastButton button)
        {
            buttons.Add(button);
            return this;
        }

        public void Show()
        {
            StringBuilder line = new StringBuilder("toast: " + string.Join(" | ", texts));
            foreach (ToastButton button in buttons)
            {
                line.Append(" [" + button.Content + ": " + button.Arguments + "]");
            }
            line.Append(" (" + arguments + ")");
            string file = Environment.GetEnvironmentVariable("CYVITRA_TOAST_LOG");
            if (string.IsNullOrEmpty(file))
            {
                Console.Error.WriteLine(line);
            }
            else
            {
                File.AppendAllText(file, line + Environment.NewLine);
            }
        }
    }

    public class ToastNotificationActivatedEventArgsCompat : EventArgs
    {
        public string Argument { get; set; }
    }

    public static class ToastNotificationManagerCompat
    {
        public static event Action<ToastNotificationActivatedEventArgsCompat> OnActivated;
    }
}
