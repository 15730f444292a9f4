/*
 * A modal dialog that shows one misspelt word with suggestions and reports which button was
 * pressed, together with the text of the editable word box. DisplaySpellChecker fills the controls
 * and shows the form, owned by a native window handle. It returns once a button handler has stored
 * the result and closed the form. Each handler goes through CloseDialog, which saves the dialog
 * position in the per-user registry, and the Load handler puts the dialog back at that spot the
 * next time.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace BriviLix
{
    public partial class SpellCheckerForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Starts at 1, so a form closed without any button handler leaves resultToReturn at 0,
        /// which matches no member.
        /// </summary>
        public enum replaceResult { Ignore = 1, IgnoreAll, Replace, ReplaceAll, Add, Stop };

        protected replaceResult resultToReturn;
        /// <summary>
        /// The text reported back as the correction. Only Replace, Replace All and Add set it;
        /// other results return whatever it held before, which starts empty.
        /// </summary>
        protected string strCorrectionToReturn = "";

        public SpellCheckerForm()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        /// <summary>
        /// When changed, updates the word suggestion text box
        /// </summary>
        private void SuggestionsListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The returned correction is whatever the editable box holds when the dialog closes.
            // Picking a suggestion only pre-fills it. Clearing the list for a later word fires this
            // with no item selected, which leaves the box as it is.
            if (SuggestionsListBox.SelectedItem == null)
                return;
            Word.Text = SuggestionsListBox.SelectedItem.ToString();

            ReplaceButton.Enabled = true;
            ReplaceAllButton.Enabled = true;
        }

        private void IgnoreButton_Click(object sender, System.EventArgs e)
        {
            resultToReturn = replaceResult.Ignore;
            CloseDialog();
        }

        /// <summary>
        /// Ignore All words
        /// </summary>
        private void IgnoreAllButton_Click(object sender, System.EventArgs e)
        {
            resultToReturn = replaceResult.IgnoreAll;
            CloseDialog();
        }

        private void ReplaceButton_Click(object sender, System.EventArgs e)
        {
            strCorrectionToReturn = Word.Text;
            resultToReturn = replaceResult.Replace;
            CloseDialog();
        }

        private void ReplaceAll_Click(object sender, System.EventArgs e)
        {
            strCorrectionToReturn = Word.Text;
            resultToReturn = replaceResult.ReplaceAll;
            CloseDialog();
        }

        private void ExitButton_Click(object sender, System.EventArgs e)
        {
            resultToReturn = replaceResult.Stop;
            CloseDialog();
        }

        public replaceResult DisplaySpellChecker(string errorWord,
            ref StringCollection suggestionList, ref string replacement, IntPtr HWnd)
        {
            SuggestionsListBox.Items.Clear();
            foreach (string stringItem in suggestionList)
            {
                SuggestionsListBox.Items.Add(stringItem);
            }

            Word.Text = errorWord;
            // Setting Word.Text above can raise TextChanged, which enables both replace buttons.
            // They are disabled again here, so a replacement needs an edit or a picked suggestion
            // first.
            ReplaceButton.Enabled = false;
            ReplaceAllButton.Enabled = false;

            // Wraps the caller's native handle so that the dialog is owned by that window.
            WindowWrapper wW = new WindowWrapper(HWnd);
            this.ShowDialog(wW);
            // ShowDialog returns only after a handler has called CloseDialog, so both values
            // reflect the button pressed.
            replacement = strCorrectionToReturn;
            return resultToReturn;
        }

        private void SpellChecker_Load(object sender, System.EventArgs e)
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey("Software\\Gallalio Enterprises\\BriviLix");
                Rectangle rect2 = new Rectangle(0, 0, Width, Height);
                // Throws if the key or either value is missing; the catch then keeps the default
                // position.
                rect2.X = (int)rk.GetValue("spldlgposx");
                rect2.Y = (int)rk.GetValue("spldlgposy");
                rk.Close();
                Screen scrn = Screen.FromRectangle(rect2);
                // The saved spot is used only if it still overlaps the working area of the screen
                // nearest to it.
                if (rect2.IntersectsWith(scrn.WorkingArea))
                {
                    Left = rect2.Left;
                    Top = rect2.Top;
                }
            }
            catch (Exception)
            {
            }
        }

        private void CloseDialog()
        {
            try
            {
                // CreateSubKey opens the key or creates it, so the position is saved even on first
                // use. Registry errors do not block closing.
                RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Gallalio Enterprises\\BriviLix");
                rk.SetValue("spldlgposx", Left);
                rk.SetValue("spldlgposy", Top);
                rk.Close();
            }
            catch (Exception)
            {
            }
            this.Close();
        }

        private void Word_TextChanged(object sender, EventArgs e)
        {
            // Any edit of the word enables replacing with the typed text.
            ReplaceButton.Enabled = true;
            ReplaceAllButton.Enabled = true;
        }

        private void Add_Click(object sender, EventArgs e)
        {
            strCorrectionToReturn = Word.Text;
            resultToReturn = replaceResult.Add;
            CloseDialog();
        }
    }
}
