/*
 * Holds the statistics window: its constructor prepares the Statistiky tables and empties the
 * buffer. Other code calls ZapisStatistikyPokudZaskrtnuto, which adds a row only while the box is
 * ticked. Reset and Save act on the same static Statistiky buffer.
 */
using System;
using System.Windows.Forms;

namespace Beetles
{
    /// <summary>
    /// Statistics window: records a row after each batch of steps while its box is ticked; closing
    /// only hides it, so FHLAVNI.fstatistiky stays usable.
    /// </summary>
    class FStatistiky : Form
    {
        /// <summary>
        /// Public so that code outside the form, for example the tests, can switch recording on.
        /// </summary>
        public CheckBox zaznamenavat;

        public FStatistiky()
        {
            // The tables are filled before the buffer is emptied; the buffer starts empty on every
            // new window.
            Statistiky.NaplnUdaje_a_JakPocty();
            Statistiky.ResetBuffer();

            Text = "Statistics";
            ClientSize = new System.Drawing.Size(330, 40);
            zaznamenavat = new CheckBox();
            zaznamenavat.Text = "Record statistics";
            zaznamenavat.SetBounds(10, 8, 140, 24);
            Button reset = new Button();
            reset.Text = "Reset";
            reset.SetBounds(160, 8, 75, 24);
            // Empties the recorded rows only; the tick state is kept.
            reset.Click += delegate { Statistiky.ResetBuffer(); };
            Button ulozit = new Button();
            ulozit.Text = "Save...";
            ulozit.SetBounds(245, 8, 75, 24);
            ulozit.Click += Ulozit_Click;
            Controls.AddRange(new Control[] { zaznamenavat, reset, ulozit });
            FormClosing += FStatistiky_FormClosing;
        }

        public void ZapisStatistikyPokudZaskrtnuto()
        {
            if (zaznamenavat.Checked)
                Statistiky.ZapisStatistikyDoBuferru();
        }

        private void Ulozit_Click(object sender, EventArgs e)
        {
            SaveFileDialog d = new SaveFileDialog();
            // The filter only suggests .csv; the file is written under whatever name the user
            // picks.
            d.Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*";
            if (d.ShowDialog(this) == DialogResult.OK)
                Statistiky.SaveToFile(d.FileName);
        }

        private void FStatistiky_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a close by the user is turned into hiding. Other reasons, such as the
            // application exiting, let the form really close, so it does not hold up shutdown.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
