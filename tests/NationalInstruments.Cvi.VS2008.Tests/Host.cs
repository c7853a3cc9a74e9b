using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using VisualStudio;
using Xunit;

// The jobs show modal dialogs and share the IDE, the registry and Config's cache: one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NationalInstruments.Cvi.VS2008.Tests
{
    /// <summary>
    /// The stand-in IDE and CVI installation that every test of this process shares, as the add-in
    /// keeps the first DTE it is given and Config keeps what it first reads; and the user's part
    /// in the dialogs that the jobs show.
    /// </summary>
    internal static class Host
    {
        public static readonly Ide Ide;

        static Host()
        {
            Program.Register(Path.Combine(Program.CviFolder, "CVI"));
            Ide = new Ide();
        }

        public static string CviDir
        {
            get { return Path.Combine(Program.CviFolder, "CVI"); }
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cvi-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs a job while a timer answers the dialogs it shows, in order, each answer given the
        /// dialog's form; returns the job's result once every answer is used.
        /// </summary>
        public static T WithDialogs<T>(Func<T> job, params Action<Form>[] answers)
        {
            Queue<Action<Form>> pending = new Queue<Action<Form>>(answers);
            HashSet<Form> answered = new HashSet<Form>();
            List<string> unexpected = new List<string>();
            T result;
            using (Timer timer = new Timer())
            {
                timer.Interval = 100;
                timer.Tick += delegate
                {
                    foreach (Form form in new List<Form>(EnumerateForms()))
                    {
                        if (form.Visible && answered.Add(form))
                        {
                            if (pending.Count == 0)
                            {
                                // A dialog that the test does not expect fails it instead of waiting forever.
                                unexpected.Add(MessageOf(form));
                                Close(form);
                                return;
                            }
                            pending.Dequeue()(form);
                            return;
                        }
                    }
                };
                timer.Start();
                result = job();
            }
            Assert.Empty(unexpected);
            Assert.Empty(pending);
            return result;
        }

        /// <summary>The message of an error dialog or a message box.</summary>
        public static string MessageOf(Form form)
        {
            Control[] errorMessage = form.Controls.Find("_errorMessageTextBox", true);
            if (errorMessage.Length > 0)
            {
                return errorMessage[0].Text;
            }
            FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            return text != null ? (string)text.GetValue(form) : form.Text;
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>Types a path into the conversion page's box and moves the focus on, as a user does.</summary>
        public static void EnterPath(Form form, string path)
        {
            TextBox box = Find<TextBox>(form, "_projectTextBox");
            box.Focus();
            box.Text = path;
            Find<Button>(form, "_browseButton").Focus();
        }

        /// <summary>Presses the wizard's Finish button.</summary>
        public static void Finish(Form form)
        {
            ((WizardDialog)form).FinishButton.PerformClick();
        }

        /// <summary>An answer that keeps the dialog's message and closes it.</summary>
        public static Action<Form> Read(List<string> messages)
        {
            return form =>
            {
                messages.Add(MessageOf(form));
                Close(form);
            };
        }

        /// <summary>Closes a message box or the error dialog, as its OK button does.</summary>
        public static void Close(Form form)
        {
            form.DialogResult = DialogResult.OK;
            form.Close();
        }

        /// <summary>The attribute of the saved project's element at the XPath.</summary>
        public static string Setting(XmlDocument project, string xpath, string attribute)
        {
            return ((XmlElement)project.SelectSingleNode(xpath)).GetAttribute(attribute);
        }

        private static IEnumerable<Form> EnumerateForms()
        {
            foreach (Form form in Application.OpenForms)
            {
                yield return form;
            }
        }
    }
}
