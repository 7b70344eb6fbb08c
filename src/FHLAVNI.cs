/*
 * Runs the main window of the beetle simulation, where every command works on the shared
 * ENGINE.model and then redraws. Each menu item, the Steps button and a click on the map call into
 * ENGINE first. They then call PrekresliVse, which clears the model's cached picture so that
 * Prekresli draws it again and refreshes the status line. Commands that build new beetles go
 * through BezVyberu, so the selection is dropped before the redraw. The constructor must load or
 * create the model before it creates the statistics window and draws anything.
 */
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
        /// <summary>
        /// Static, so other code reaches the statistics window through the class; each new main
        /// window replaces it with a fresh instance.
        /// </summary>
        public static FStatistiky fstatistiky;

        MenuStrip menu;
        NumericUpDown kolik;
        Label stav;
        PictureBox obraz;
        /// <summary>
        /// Made only when a click first selects a beetle, and made again if the user closed it,
        /// because a closed form is disposed.
        /// </summary>
        UkazBrouka ukazBrouka;

        public FHLAVNI()
        {
            // Without a model nothing below can run, so a failure shows its message and ends the
            // process with exit code 1.
            try
            {
                ENGINE.NactiNeboVytvorModel();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                Environment.Exit(1);
            }
            // FStatistiky's constructor empties the statistics buffer, so opening a new main
            // window also starts recording afresh.
            fstatistiky = new FStatistiky();

            Text = "Beetles";
            menu = new MenuStrip();
            ToolStripMenuItem soubor = new ToolStripMenuItem("File");
            // The selection is cleared inside the action, so only when a file was actually loaded;
            // SeSouborem redraws in either case.
            soubor.DropDownItems.Add("Load map...", null, delegate { SeSouborem(new OpenFileDialog(), delegate(string f) { ENGINE.model.mapa.LoadFromFile(f); ENGINE.model.VybranyBroucek = null; }); });
            // ENGINE.model.mapa is read on each click, not when the menu is built, so this saves
            // whichever map the model holds at that moment.
            soubor.DropDownItems.Add("Save map...", null, delegate { SeSouborem(new SaveFileDialog(), ENGINE.model.mapa.SaveToFile); });
            soubor.DropDownItems.Add("Load parameters...", null, delegate { SeSouborem(new OpenFileDialog(), Params.LoadFromFile); });
            soubor.DropDownItems.Add("Save parameters...", null, delegate { SeSouborem(new SaveFileDialog(), Params.SaveToFile); });
            soubor.DropDownItems.Add("Run script...", null, delegate { SeSouborem(new OpenFileDialog(), Model.ProvedSkript); });
            ToolStripMenuItem simulace = new ToolStripMenuItem("Simulation");
            // As the command tests show, Undo changes nothing unless Params.AllowUndo was on
            // during the last batch of steps.
            simulace.DropDownItems.Add("Undo", null, delegate { ENGINE.ObnovZeZalohy(); BezVyberu(); });
            // Reset repeats the same fresh start (step count 1, same beetles), while New attempt
            // draws a different random seed and so different beetles.
            simulace.DropDownItems.Add("Reset", null, delegate { ENGINE.RESTART_InicializujBrouckyAKytky(); BezVyberu(); });
            simulace.DropDownItems.Add("New attempt", null, delegate { ENGINE.RESTART_ZnovuAJinak(); BezVyberu(); });
            simulace.DropDownItems.Add("Parameters...", null, Parametry_Click);
            // Clearing marks changes only the drawing, so the selection is kept.
            simulace.DropDownItems.Add("Clear marks", null, delegate { ENGINE.ZrusVsechnyZnacky(); PrekresliVse(); });
            menu.Items.Add(soubor);
            menu.Items.Add(simulace);
            menu.Items.Add("Statistics", null, Statistiky_Click);
            kolik = new NumericUpDown();
            // The minimum stays at the default 0 with no decimals, so the value always fits the
            // Int32 cast in Kroky_Click.
            kolik.Maximum = 1000000;
            kolik.Value = 10;
            kolik.SetBounds(5, 30, 60, 20);
            Button kroky = new Button();
            kroky.Text = "Steps";
            kroky.SetBounds(70, 28, 75, 24);
            kroky.Click += Kroky_Click;
            stav = new Label();
            stav.SetBounds(155, 32, 465, 20);
            obraz = new PictureBox();
            // The picture sits under the menu and the Steps row. With AutoSize the box takes the
            // image's size, so a click's coordinates are image pixels.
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
            // A null picture means ZrusCelyObraz cleared it after a change, so it is drawn only
            // when needed.
            if (m.CelyObraz == null)
                m.NakresliCelyObraz();
            obraz.Image = m.CelyObraz;
            // The width is at least 620 so the status label fits, because it ends at 155 + 465.
            // Example: a 30 × 20 map at 20 pixels a cell gives a 600 × 400 picture and a client
            // area of 620 × 458.
            ClientSize = new Size(Math.Max(m.CelyObraz.Width, 620), obraz.Top + m.CelyObraz.Height);
            stav.Text = String.Format("Steps: {0}  Beetles: {1}  Food: {2}  Energy: {3}  Children: {4}",
                m.PocetKroku, m.PocetBroucku, m.mapa.FlowerCount, m.mapa.TotalEnergy, m.PocetDeti);
            // An open beetle window is refreshed with the current selection, which may be null.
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
            // A count of 0 is passed on as it is; the full redraw follows because the steps change
            // the map.
            ENGINE.VykonejKroky((Int32)kolik.Value);
            PrekresliVse();
        }

        private void Obraz_MouseClick(object sender, MouseEventArgs e)
        {
            // The selection is refreshed even when the click hits no beetle; Prekresli still runs,
            // so the status line and an open beetle window follow the new state.
            ENGINE.VyberBrouckaNaXY(e.X, e.Y);
            if (ENGINE.model.VybranyBroucek != null)
            {
                if (ukazBrouka == null || ukazBrouka.IsDisposed)
                {
                    ukazBrouka = new UkazBrouka(this);
                    ukazBrouka.StartPosition = FormStartPosition.Manual;
                    // The position is set only for a new window, so a window that is reused stays
                    // where the user moved it.
                    ukazBrouka.Location = new Point(Left, Bottom);
                }
                ukazBrouka.Show();
            }
            Prekresli();
        }

        private void Statistiky_Click(object sender, EventArgs e)
        {
            // A window that is already visible keeps its place and is only brought to the front.
            if (!fstatistiky.Visible)
            {
                fstatistiky.StartPosition = FormStartPosition.Manual;
                fstatistiky.Location = new Point(Right, Top);
            }
            fstatistiky.Show();
            fstatistiky.BringToFront();
        }

        /// <summary>
        /// Asks for a file with the dialog, hands its name on and redraws.
        /// </summary>
        private void SeSouborem(FileDialog d, Action<string> akce)
        {
            // Cancel skips the action but still redraws. An exception from the action is not
            // caught here.
            if (d.ShowDialog(this) == DialogResult.OK)
                akce(d.FileName);
            PrekresliVse();
        }

        /// <summary>
        /// After a command that builds new beetle objects the old selection is gone from the map.
        /// </summary>
        private void BezVyberu()
        {
            ENGINE.model.VybranyBroucek = null;
            PrekresliVse();
        }

        /// <summary>
        /// The parameters as text; OK applies them line by line, and LoadFromString reports a line
        /// that it rejects.
        /// </summary>
        private void Parametry_Click(object sender, EventArgs e)
        {
            Form f = new Form();
            f.Text = "Parameters";
            f.ClientSize = new Size(520, 560);
            TextBox text = new TextBox();
            text.Multiline = true;
            text.AcceptsReturn = true;
            text.WordWrap = false;
            text.ScrollBars = ScrollBars.Both;
            text.Font = new Font(FontFamily.GenericMonospace, 9);
            text.SetBounds(5, 5, 510, 515);
            // The text is split on '\n' here and joined again with '\n' below before it goes to
            // LoadFromString.
            text.Lines = Params.SaveToString().Split('\n');
            Button ok = new Button();
            ok.Text = "OK";
            // Enter inserts a new line because the box accepts Return, so only a click on OK
            // applies the text. Escape or Cancel closes the dialog without applying it.
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(355, 528, 75, 24);
            Button zrusit = new Button();
            zrusit.Text = "Cancel";
            zrusit.DialogResult = DialogResult.Cancel;
            zrusit.SetBounds(440, 528, 75, 24);
            f.Controls.AddRange(new Control[] { text, ok, zrusit });
            f.CancelButton = zrusit;
            if (f.ShowDialog(this) == DialogResult.OK)
                Params.LoadFromString(String.Join("\n", text.Lines));
            // Runs on Cancel too, and also after parameters that affect the drawing have changed.
            PrekresliVse();
        }
    }
}
