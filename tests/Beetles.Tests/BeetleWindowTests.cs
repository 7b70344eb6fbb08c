/*
 * Checks the beetle's algorithm table and its marks on the map: clicks on a cell step its
 * instruction, the drawn table follows the state in use, and a mark shows until all marks are
 * cleared. Each test opens the main window through MainWindowTests.OtevriOkno for the shipped map
 * and fixed seed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Xunit;

namespace Beetles.Tests
{
    public class BeetleWindowTests
    {
        [Fact]
        public void ClicksOnATableCellChangeItsInstructionWithWrapAround()
        {
            Params.MaxStates = 1;
            MainWindowTests.OtevriOkno();
            Beetle b = ENGINE.model.mapa.ListPOfBeetlesForReevaluatingTotalEnergy()[0];
            // The cell for left 1, ahead 2, right 3 lies at x 32 + 2 * 130 + 3 * 20, y 52 + 1 * 20.
            int x = 32 + 2 * 130 + 3 * 20 + 5, y = 52 + 20 + 5;
            b.gen.algorithm[0, 1, 2, 3] = Instruction.Forward;
            // The third argument moves one instruction back or forth with wrap-around. From
            // Forward, −1 gives Nothing, then +1 gives Forward again and another +1 gives
            // TurnLeft.
            b.ZmenAlgoritmus(x, y, -1);
            Assert.Equal(Instruction.Nothing, b.gen.algorithm[0, 1, 2, 3]);
            b.ZmenAlgoritmus(x, y, 1);
            Assert.Equal(Instruction.Forward, b.gen.algorithm[0, 1, 2, 3]);
            b.ZmenAlgoritmus(x, y, 1);
            Assert.Equal(Instruction.TurnLeft, b.gen.algorithm[0, 1, 2, 3]);

            string pred = b.gen.SaveToString();
            // Neither (5, 5) nor a point in the first block past five cell columns (x 137) changes
            // anything, so the saved text must stay the same.
            b.ZmenAlgoritmus(5, 5, 1);
            b.ZmenAlgoritmus(32 + 5 * 20 + 5, y, 1);
            Assert.Equal(pred, b.gen.SaveToString());
        }

        [Fact]
        public void TheTableShowsTheStateInUse()
        {
            // Params is static and shared between tests, so MaxStates goes back to 1 in the
            // finally block.
            Params.MaxStates = 2;
            try
            {
                MainWindowTests.OtevriOkno();
                Beetle b = ENGINE.model.mapa.ListPOfBeetlesForReevaluatingTotalEnergy()[0];
                // The same cell holds different instructions in state 0 and state 1, so the drawn
                // pixel shows which state the table used.
                b.gen.algorithm[0, 4, 4, 4] = Instruction.Forward;
                b.gen.algorithm[1, 4, 4, 4] = Instruction.Nothing;
                Bitmap pic = new Bitmap(700, 200);
                using (Graphics g = Graphics.FromImage(pic))
                    b.gen.DrawAlgorithm(ENGINE.model.mapa.bmpIkony, g, 0, 0, 0, 0);
                // The cell for left 4, ahead 4, right 4 lies at x 32 + 4 * 130 + 4 * 20, y 52 + 4 * 20.
                Color ikona = ENGINE.model.mapa.bmpIkony.GetPixel((8 + (int)Instruction.Forward) * 20 + 10, 10);
                // Compares the middle of the cell with the middle of the Forward icon, which lies
                // at column 8 + its value in the icon strip.
                Assert.Equal(ikona.ToArgb(), pic.GetPixel(32 + 4 * 130 + 4 * 20 + 10, 52 + 4 * 20 + 10).ToArgb());
            }
            finally
            {
                Params.MaxStates = 1;
            }
        }

        [Fact]
        public void AMarkShowsRoundItsBeetleOnTheMapUntilClearMarks()
        {
            MainWindowTests.OtevriOkno();
            List<Beetle> broucci = ENGINE.model.mapa.ListPOfBeetlesForReevaluatingTotalEnergy();
            broucci[0].Znacka = true;
            // Beetle 0 gets a red mark and beetle 3 a mark with no colour set.
            broucci[0].BarvaZnacky = Color.Red.ToArgb();
            broucci[3].Znacka = true;
            // The cached picture has to be cleared, or the mark would not appear in it.
            ENGINE.model.ZrusCelyObraz();
            ENGINE.model.NakresliCelyObraz();
            // The corner pixel of a 20-pixel cell is red, so the mark is drawn round the cell.
            Assert.Equal(Color.Red.ToArgb(), ENGINE.model.CelyObraz.GetPixel(broucci[0].x * 20, broucci[0].y * 20).ToArgb());
            ENGINE.ZrusVsechnyZnacky();
            Assert.DoesNotContain(ENGINE.model.mapa.ListPOfBeetlesForReevaluatingTotalEnergy(), b => b.Znacka);
            ENGINE.model.ZrusCelyObraz();
            ENGINE.model.NakresliCelyObraz();
            // After ZrusVsechnyZnacky and a redraw, the same corner is no longer red.
            Assert.NotEqual(Color.Red.ToArgb(), ENGINE.model.CelyObraz.GetPixel(broucci[0].x * 20, broucci[0].y * 20).ToArgb());
        }
    }
}
