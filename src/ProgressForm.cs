/*
 * Small window that shows a percentage label and a 0 to 100 bar; SetProgress repaints at once, so
 * the display advances even while the calling thread is busy copying files.
 */
using System.Runtime;
using System.Windows.Forms;

namespace OnSupport_Updater
{
    public partial class ProgressForm : Form
    {
        public ProgressForm()
        {
            InitializeComponent();
            progressBar.Maximum = 100;
            progressBar.Minimum = 0;
            percentLabel.Text = "";
        }

        public void SetProgress(int percentage)
        {
            percentLabel.Text = percentage.ToString() + "%";
            // Values outside 0 to 100 make the ProgressBar throw.
            progressBar.Value = percentage;
            Update( );
        }

        public void Localize(string twoLetterISOLanguageName)
        {
            var resources = MultiLanguageResourceManager.GetInstance(twoLetterISOLanguageName);
            this.progressingLabel.Text = resources[ MultiLanguageResourceManager.StringTag.Label_Progressing ];
        }
    }
}
