using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace IPSetTool.Tests
{
    /// <summary>
    /// Answers the modal dialogs that a job opens, in turn: each answer presses a button by its text
    /// ("OK", "Yes", "No", "Cancel"), and "name|OK" types the name into the dialog first; a dialog
    /// beyond the answers given is closed. Captions keeps each dialog's title.
    /// </summary>
    public sealed class Dialogs : IDisposable
    {
        private readonly Queue<string> answers;
        /// <summary>
        /// A WinForms timer ticks on the UI thread and keeps ticking inside a dialog's modal loop,
        /// so it can answer a dialog while the click that opened it is still blocked.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 50 };

        public List<string> Captions { get; } = new List<string>();

        public Dialogs(params string[] answers)
        {
            this.answers = new Queue<string>(answers);
            timer.Tick += (sender, e) => AnswerOpenDialog();
            timer.Start();
        }

        private void AnswerOpenDialog()
        {
            // Takes the most recently opened modal, visible form, so a dialog raised from another
            // dialog is answered first.
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
            if (dialog == null)
                return;
            Captions.Add(dialog.Text);
            // A dialog beyond the answers is closed rather than left open, so the test cannot hang
            // on it.
            if (answers.Count == 0)
            {
                dialog.Close();
                return;
            }
            string[] answer = answers.Dequeue().Split('|');
            if (answer.Length > 1)
                dialog.Controls.OfType<TextBox>().First().Text = answer[0];
            dialog.Controls.OfType<Button>().First(b => b.Text == answer.Last()).PerformClick();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
