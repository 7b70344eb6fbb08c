using System;
using System.Drawing;
using System.Windows.Forms;

namespace Beetles
{
    /// <summary>
    /// Main window: the map's picture with the status line, steps, the selection by a click, which
    /// opens the beetle window, and the commands.
    /// </summary>
    class FHLAVNI : Form
    {
        public static FStatistiky fstatistiky;

        MenuStrip menu;
        NumericUpDown kolik;
        Label stav;
        PictureBox obraz;
        UkazBrouka ukazBrouka;

        public FHLAVNI()
        {
            try
            {
                ENGINE.NactiNeboVytvorModel();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Environment.Exit(1);
            }
            fstatistiky = new FStatistiky();

            Text = "Beetles";
            menu = new MenuStrip();
            menu.Items.Add("Statistics", null, delegate { fstatistiky.Show(); fstatistiky.BringToFront(); });
            menu.Items.Add("Clear marks", null, delegate { ENGINE.ZrusVsechnyZnacky(); PrekresliVse(); });
            kolik = new NumericUpDown();
            kolik.Maximum = 1000000;
            kolik.Value = 10;
            kolik.SetBounds(5, 30, 60, 20);
            Button kroky = new Button();
            kroky.Text = "Steps";
            kroky.SetBounds(70, 28, 75, 24);
            kroky.Click += Kroky_Click;
            stav = new Label();
            stav.SetBounds(155, 32, 600, 20);
            obraz = new PictureBox();
            obraz.Location = new Point(0, 58);
            obraz.SizeMode = PictureBoxSizeMode.AutoSize;
            obraz.MouseClick += Obraz_MouseClick;
            Controls.AddRange(new Control[] { kolik, kroky, stav, obraz, menu });
            MainMenuStrip = menu;
            Prekresli();
        }

        /// <summary>
        /// Shows the cached picture, drawing it first when it was cleared, and the status line.
        /// </summary>
        public void Prekresli()
        {
            Model m = ENGINE.model;
            if (m.CelyObraz == null)
                m.NakresliCelyObraz();
            obraz.Image = m.CelyObraz;
            ClientSize = new Size(Math.Max(m.CelyObraz.Width, 760), obraz.Top + m.CelyObraz.Height);
            stav.Text = String.Format("Steps: {0}  Beetles: {1}  Food: {2}  Energy: {3}  Children: {4}",
                m.PocetKroku, m.PocetBroucku, m.mapa.FlowerCount, m.mapa.TotalEnergy, m.PocetDeti);
            if (ukazBrouka != null && !ukazBrouka.IsDisposed)
                ukazBrouka.Ukaz(m.VybranyBroucek);
        }

        /// <summary>
        /// Redraws after the model changed: the cached picture is cleared first.
        /// </summary>
        public void PrekresliVse()
        {
            ENGINE.model.ZrusCelyObraz();
            Prekresli();
        }

        private void Kroky_Click(object sender, EventArgs e)
        {
            ENGINE.VykonejKroky((Int32)kolik.Value);
            PrekresliVse();
        }

        private void Obraz_MouseClick(object sender, MouseEventArgs e)
        {
            ENGINE.VyberBrouckaNaXY(e.X, e.Y);
            if (ENGINE.model.VybranyBroucek != null && (ukazBrouka == null || ukazBrouka.IsDisposed))
            {
                ukazBrouka = new UkazBrouka(this);
                ukazBrouka.StartPosition = FormStartPosition.Manual;
                ukazBrouka.Location = new Point(Left, Bottom);
            }
            if (ENGINE.model.VybranyBroucek != null)
                ukazBrouka.Show();
            Prekresli();
        }
    }
}
