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
            b.ZmenAlgoritmus(x, y, -1);
            Assert.Equal(Instruction.Nothing, b.gen.algorithm[0, 1, 2, 3]);
            b.ZmenAlgoritmus(x, y, 1);
            Assert.Equal(Instruction.Forward, b.gen.algorithm[0, 1, 2, 3]);
            b.ZmenAlgoritmus(x, y, 1);
            Assert.Equal(Instruction.TurnLeft, b.gen.algorithm[0, 1, 2, 3]);

            string pred = b.gen.SaveToString();
            b.ZmenAlgoritmus(5, 5, 1);
            b.ZmenAlgoritmus(32 + 5 * 20 + 5, y, 1);
            Assert.Equal(pred, b.gen.SaveToString());
        }

        [Fact]
        public void AMarkShowsRoundItsBeetleOnTheMapUntilClearMarks()
        {
            MainWindowTests.OtevriOkno();
            List<Beetle> broucci = ENGINE.model.mapa.ListPOfBeetlesForReevaluatingTotalEnergy();
            broucci[0].Znacka = true;
            broucci[0].BarvaZnacky = Color.Red.ToArgb();
            broucci[3].Znacka = true;
            ENGINE.model.ZrusCelyObraz();
            ENGINE.model.NakresliCelyObraz();
            Assert.Equal(Color.Red.ToArgb(), ENGINE.model.CelyObraz.GetPixel(broucci[0].x * 20, broucci[0].y * 20).ToArgb());
            ENGINE.ZrusVsechnyZnacky();
            Assert.DoesNotContain(ENGINE.model.mapa.ListPOfBeetlesForReevaluatingTotalEnergy(), b => b.Znacka);
            ENGINE.model.ZrusCelyObraz();
            ENGINE.model.NakresliCelyObraz();
            Assert.NotEqual(Color.Red.ToArgb(), ENGINE.model.CelyObraz.GetPixel(broucci[0].x * 20, broucci[0].y * 20).ToArgb());
        }
    }
}
