/*
 * Checks the main window and its commands on the shipped map: picture size, stepping, selection by
 * click, a mother that dies without a child, and statistics rows. Parallel runs are disabled for
 * the assembly because every test shares the static ENGINE, Params and FHLAVNI.fstatistiky.
 * OtevriOkno resets the parameters these tests rely on.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Beetles.Tests
{
    public class MainWindowTests
    {
        /// <summary>
        /// Sets the parameters these tests rely on and creates the main window as Program does.
        /// </summary>
        internal static FHLAVNI OtevriOkno()
        {
            // An empty InputPath with __mapa.bmp loads the shipped map; the fixed seed makes the
            // beetles repeat, and undo is off.
            Params.InputPath = "";
            Params.MapFileName = "__mapa.bmp";
            Params.RandomSeed = 12345678;
            Params.AllowUndo = false;
            return new FHLAVNI();
        }

        [Fact]
        public void TheWindowOpensOnTheShippedMap()
        {
            OtevriOkno();
            // 30 × 20 cells at 20 pixels each gives a 600 × 400 picture, and a fresh model starts
            // at step 1.
            Assert.Equal(new System.Drawing.Size(30 * 20, 20 * 20), ENGINE.model.CelyObraz.Size);
            Assert.Equal(1, ENGINE.model.PocetKroku);
            Assert.True(ENGINE.model.PocetBroucku > 0);
        }

        [Fact]
        public void StepsAdvanceTheStepCount()
        {
            OtevriOkno();
            int pred = ENGINE.model.PocetKroku;
            ENGINE.VykonejKroky(10);
            Assert.Equal(pred + 10, ENGINE.model.PocetKroku);
        }

        [Fact]
        public void AClickOnABeetleSelectsIt()
        {
            OtevriOkno();
            Beetle b = ENGINE.model.mapa.ListPOfBeetlesForReevaluatingTotalEnergy()[7];
            // A point 15 pixels right and 3 down inside the beetle's 20-pixel cell still selects
            // that same beetle object.
            ENGINE.VyberBrouckaNaXY(b.x * 20 + 15, b.y * 20 + 3);
            Assert.Same(b, ENGINE.model.VybranyBroucek);
        }

        [Fact]
        public void AMotherWithTooLittleEnergyForHerChildDiesWithoutIt()
        {
            OtevriOkno();
            Map mapa = ENGINE.model.mapa;
            Beetle matka = mapa.ListPOfBeetlesForReevaluatingTotalEnergy()[0];
            matka.PrejdiDoJinehoStavu(mapa.ListPOfBeetlesForReevaluatingTotalEnergy()[1]);
            matka.ceka = 1;
            matka.vek = 0;
            // Energy just above one step's cost, with a child investment of 1000. After one step
            // she is gone from her field and from the list, and no child has been counted.
            matka.energie = Params.EnergyPerStep + 1;
            matka.gen.InvesticeDoDeti = 1000;
            int broucku = mapa.ListPOfBeetlesForReevaluatingTotalEnergy().Count;
            matka.UdelejKrok();
            Assert.Null(mapa.BeatleAtField(matka.x, matka.y));
            Assert.Equal(broucku - 1, mapa.ListPOfBeetlesForReevaluatingTotalEnergy().Count);
            Assert.Equal(0, ENGINE.model.PocetDeti);
        }

        [Theory]
        [InlineData("....X.|......|......|......|......|......|......|......|......|......|......|......")]
        [InlineData("XXXXXX|X.X...|......|..XX..|......|......|......|......|......|......|.....X|XXXXXX")]
        public void EachBatchAddsARowThatMatchesTheHeader(string maska)
        {
            // Both masks must give rows with as many fields as the header.
            Params.StatisticsMask = maska;
            OtevriOkno();
            // Three batches with recording ticked. A save into a folder that does not exist throws
            // DirectoryNotFoundException, and recording goes on, so a fourth batch gives 4 rows
            // plus the header, 5 lines in all.
            FHLAVNI.fstatistiky.zaznamenavat.Checked = true;
            for (int i = 0; i < 3; i++)
                ENGINE.VykonejKroky(5);
            // A file that can't be written fails the save, and recording goes on.
            Assert.Throws<DirectoryNotFoundException>(() => Statistiky.SaveToFile(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "x.csv")));
            ENGINE.VykonejKroky(5);
            string csv = Path.GetTempFileName();
            Statistiky.SaveToFile(csv);
            string[] radky = File.ReadAllLines(csv);
            File.Delete(csv);
            Assert.Equal(5, radky.Length);
            foreach (string radek in radky)
                Assert.Equal(radky[0].Split(';').Length, radek.Split(';').Length);
        }
    }
}
