/*
 * Exercises the menu commands through ENGINE, Params, Map and Model without clicking the menu:
 * undo, reset versus new attempt, the parameter text, map files and scripts. Each test starts from
 * OtevriOkno's settings or resets the static parameters it changed, because every test shares
 * them.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace Beetles.Tests
{
    public class CommandTests
    {
        [Fact]
        public void UndoBringsBackTheStateBeforeTheBatchOnlyWhenAllowed()
        {
            MainWindowTests.OtevriOkno();
            // With undo on, the backup holds the state before the last batch. After 3 steps, 10
            // more steps and an undo, the count and the beetles match the state after the 3 steps.
            Params.AllowUndo = true;
            ENGINE.VykonejKroky(3);
            int kroky = ENGINE.model.PocetKroku;
            string broucci = ENGINE.model.mapa.BroucciToString();
            ENGINE.VykonejKroky(10);
            ENGINE.ObnovZeZalohy();
            Assert.Equal(kroky, ENGINE.model.PocetKroku);
            Assert.Equal(broucci, ENGINE.model.mapa.BroucciToString());

            // With undo off, the second undo leaves the 10 new steps in place, so the count is
            // kroky + 10.
            Params.AllowUndo = false;
            ENGINE.VykonejKroky(10);
            ENGINE.ObnovZeZalohy();
            Assert.Equal(kroky + 10, ENGINE.model.PocetKroku);
        }

        [Fact]
        public void ResetRepeatsTheFreshStartAndANewAttemptDoesNot()
        {
            MainWindowTests.OtevriOkno();
            string broucci = ENGINE.model.mapa.BroucciToString();
            ENGINE.VykonejKroky(10);
            // Reset goes back to step 1 and the exact beetles the window opened with under seed
            // 12345678.
            ENGINE.RESTART_InicializujBrouckyAKytky();
            Assert.Equal(1, ENGINE.model.PocetKroku);
            Assert.Equal(broucci, ENGINE.model.mapa.BroucciToString());

            // A new attempt also starts at step 1 but changes the seed away from 12345678, so the
            // beetles differ.
            ENGINE.RESTART_ZnovuAJinak();
            Assert.Equal(1, ENGINE.model.PocetKroku);
            Assert.NotEqual(12345678, Params.RandomSeed);
            Assert.NotEqual(broucci, ENGINE.model.mapa.BroucciToString());
        }

        [Fact]
        public void ParametersTextRoundTripsAndRejectsUnknownLines()
        {
            // Values different from the ones set below, so a round trip through SaveToString and
            // ZpracujRadek proves each was read back.
            Params.EnergyPerStep = 7;
            Params.FoodGlobalGrow = 0.25;
            Params.ExperimentName = "Round trip";
            Params.AllowUndo = true;
            string text = Params.SaveToString();
            Params.EnergyPerStep = 10;
            Params.FoodGlobalGrow = 1;
            Params.ExperimentName = "";
            Params.AllowUndo = false;
            foreach (string radek in text.Split('\n'))
                Params.ZpracujRadek(radek);
            Assert.Equal(7, Params.EnergyPerStep);
            Assert.Equal(0.25, Params.FoodGlobalGrow);
            Assert.Equal("Round trip", Params.ExperimentName);
            Assert.True(Params.AllowUndo);

            // A misspelt name and a bool written as "yes" both throw. The rejected line leaves
            // AllowUndo at its earlier value, true.
            Exception e = Assert.Throws<Exception>(() => Params.ZpracujRadek("#  EnergyPerStepp = 3"));
            Assert.StartsWith("ERR: Unrecognized parameter", e.Message);
            Assert.Throws<Exception>(() => Params.ZpracujRadek("#AllowUndo = yes"));
            Assert.True(Params.AllowUndo);
            // Put back the values other tests expect from the shared Params.
            Params.AllowUndo = false;
            Params.EnergyPerStep = 10;
        }

        [Fact]
        public void AMapSavedAndLoadedBackKeepsItsSizeAndTheBeetlesThatFit()
        {
            MainWindowTests.OtevriOkno();
            Map mapa = ENGINE.model.mapa;
            string broucci = mapa.BroucciToString();
            string slozka = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(slozka);
            try
            {
                // The shipped map is 30 × 20 cells; saving it as a bitmap and loading it back
                // keeps the size and every beetle.
                mapa.SaveToFile(Path.Combine(slozka, "m.bmp"));
                Assert.True(File.Exists(Path.Combine(slozka, "m.bmp")));
                mapa.LoadFromFile(Path.Combine(slozka, "m.bmp"));
                Assert.Equal(30, mapa.SizeX);
                Assert.Equal(20, mapa.SizeY);
                Assert.Equal(broucci, mapa.BroucciToString());

                // Only beetles with x below 20 lie inside the 20 × 20 crop of the shipped map, so
                // after loading the crop, exactly that many must remain.
                int vlevo = mapa.ListPOfBeetlesForReevaluatingTotalEnergy().Count(b => b.x < 20);
                using (Bitmap cela = new Bitmap("__mapa.bmp"))
                using (Bitmap mensi = cela.Clone(new Rectangle(0, 0, 20, 20), cela.PixelFormat))
                    mensi.Save(Path.Combine(slozka, "mensi.bmp"));
                mapa.LoadFromFile(Path.Combine(slozka, "mensi.bmp"));
                Assert.Equal(20, mapa.SizeX);
                Assert.Equal(vlevo, mapa.ListPOfBeetlesForReevaluatingTotalEnergy().Count);
            }
            finally
            {
                Directory.Delete(slozka, true);
                // Reset so that later tests open the shipped map again.
                Params.InputPath = "";
                Params.MapFileName = "__mapa.bmp";
            }
        }

        [Fact]
        public void AScriptRunWritesTheStatisticsRowsOfItsSteps()
        {
            MainWindowTests.OtevriOkno();
            string skript = Path.GetTempFileName();
            // The script sets StatisticsStep to 5, empties the statistics, runs 20 steps and saves
            // both the statistics and the parameters; the expected files are skript_21.csv and
            // skript_21.par.
            File.WriteAllText(skript, "#   StatisticsStep = 5\nreset_stats\nrun 20\nsave_stats skript_{1}\nsave_params skript_{1}\n");
            try
            {
                Model.ProvedSkript(skript);
                string[] radky = File.ReadAllLines("skript_21.csv");
                // After the header there is one row every 5 steps, and each row's first field is
                // its step: 5, 10, 15, 20.
                Assert.Equal(new[] { "5", "10", "15", "20" }, radky.Skip(1).Select(r => r.Split(';')[0]));
                Assert.True(File.Exists("skript_21.par"));
            }
            finally
            {
                File.Delete(skript);
                File.Delete("skript_21.csv");
                File.Delete("skript_21.par");
                // Restores the step value the other tests use.
                Params.StatisticsStep = 10000;
            }
        }
    }
}
