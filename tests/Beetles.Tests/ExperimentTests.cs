/*
 * Checks the console experiment runner and its helpers: the report a run line writes, the stop on
 * an unknown parameter, the moving average, percentiles of a histogram and the end buckets for
 * out-of-range values. Spust gives each run its own temporary folder and captures what the runner
 * prints.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Beetles.Tests
{
    public class ExperimentTests
    {
        /// <summary>
        /// Runs the console runner on a parameter file whose first line points the output at a new
        /// folder; gives the files written there and what the runner printed.
        /// </summary>
        static string[] Spust(string parametry, out string konzole)
        {
            // A fresh folder, so the files returned are exactly those the runner wrote, besides
            // the parameter file itself.
            string slozka = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(slozka);
            string soubor = Path.Combine(slozka, "parametry.txt");
            // The OutputPath line comes first and ends with a separator, so the runner's file
            // names land inside the folder.
            File.WriteAllText(soubor, "#OutputPath = " + slozka + Path.DirectorySeparatorChar + "\n" + parametry);
            TextWriter puvodni = Console.Out;
            StringWriter vystup = new StringWriter();
            // Console output is captured and restored in the finally block, and OutputPath is
            // reset, even when the runner throws.
            Console.SetOut(vystup);
            try
            {
                _Program._Main(new[] { soubor });
            }
            finally
            {
                Console.SetOut(puvodni);
                Params.OutputPath = "";
            }
            konzole = vystup.ToString();
            // The folder is left in place; a caller that got files deletes it.
            return Directory.GetFiles(slozka).Where(f => f != soubor).ToArray();
        }

        [Fact]
        public void ARunLineWritesOneReportInOrder()
        {
            // A fixed seed and a mother–father table. With SurvivedPopulation 1 and MaxAttempts 2
            // the runner reports that 1 of 1 population survived.
            Params.RandomSeed = 12345678;
            Params.OutputMotherFatherTable = true;
            string konzole;
            string[] soubory = Spust("#ExperimentName = Test run\n#ExperimentDescription = Three windows\n" +
                "#StatisticsBegin = 0\n#StatisticsNumber = 3\n#StatisticsStep = 10\n" +
                "#SurvivedPopulation = 1\n#MaxAttempts = 2\nrun\n", out konzole);
            Assert.Contains("End of attempts, from 1 populations 1 survived", konzole);
            Assert.Single(soubory);
            Assert.EndsWith("Test run.txt", soubory[0]);
            string[] r = File.ReadAllLines(soubory[0]);
            // The report starts with the name, the description and a blank line. Then come only #
            // parameter lines up to "start: ", then a steps line and a counts line, and it ends
            // with "end: " and the closing marker.
            Assert.Equal(new[] { "Test run", "Three windows", "" }, r.Take(3));
            int start = Array.FindIndex(r, l => l.StartsWith("start: "));
            Assert.True(start > 3 && r.Skip(3).Take(start - 3).All(l => l.StartsWith("#")));
            Assert.StartsWith(" Steps:", r[start + 1]);
            Assert.StartsWith("------- Counts", r[start + 2]);
            Assert.StartsWith("end: ", r[r.Length - 2]);
            Assert.Equal("----------- the end --------", r[r.Length - 1]);
            Directory.Delete(Path.GetDirectoryName(soubory[0]), true);
        }

        [Fact]
        public void AnUnknownParameterStopsReading()
        {
            string konzole;
            // The unknown line is printed as an error and reading stops, so no report file is
            // written.
            string[] soubory = Spust("#NoSuchParameter = 1\nrun\n", out konzole);
            Assert.Contains("ERR: Unrecognized parameter: #NoSuchParameter = 1", konzole);
            Assert.Empty(soubory);
        }

        [Fact]
        public void MovingAverageIsTimesTenOverTheLastValues()
        {
            // Window of 3; Prumer10 is ten times the mean of the last values. 3 gives 30, then 3
            // and 4 give 35, and after 8 and 10 the last three, 4, 8 and 10, give 73.
            KlouzavyPrumer kp = new KlouzavyPrumer(3);
            kp.Add(3);
            Assert.Equal(30, kp.Prumer10);
            kp.Add(4);
            Assert.Equal(35, kp.Prumer10);
            kp.Add(8);
            kp.Add(10);
            Assert.Equal(73, kp.Prumer10);
        }

        [Fact]
        public void PercentilesOfAKnownHistogram()
        {
            // The histogram holds the values 2, 3, 3 and 7: min 2, max 7, quartiles 2, 3 and 3,
            // and mean 15 / 4 = 3.75.
            int[] pole = new int[10];
            pole[2] = 1;
            pole[3] = 2;
            pole[7] = 1;
            int i25, i50, i75, min, max;
            double prumer;
            new oldStatistiky().SpoctiPercentily(pole, out i25, out i50, out i75, out min, out max, out prumer);
            Assert.Equal(new[] { 2, 3, 3, 2, 7 }, new[] { i25, i50, i75, min, max });
            Assert.Equal(3.75, prumer);
        }

        [Fact]
        public void ValuesOutsideTheHistogramCountInTheEndBuckets()
        {
            // The model is built directly, without a window, from the shipped map.
            Params.InputPath = "";
            Params.MapFileName = "__mapa.bmp";
            Model model = new Model();
            var broucci = model.mapa.ListPOfBeetlesForReevaluatingTotalEnergy();
            // −5 and 5000 lie outside the histogram. The sum still equals the beetle count, so
            // values below land in bucket 0 and 5000 lands alone in the last bucket.
            broucci[0].gen.InvesticeDoDeti = -5;
            broucci[1].gen.InvesticeDoDeti = 5000;
            oldStatistiky stat = new oldStatistiky();
            model.PripoctiStatistiky(stat);
            Assert.Equal(broucci.Count, stat.InvesticeDoDeti.Sum());
            Assert.Equal(broucci.Count(b => b.gen.InvesticeDoDeti <= 0), stat.InvesticeDoDeti[0]);
            Assert.Equal(1, stat.InvesticeDoDeti[stat.InvesticeDoDeti.Length - 1]);
        }
    }
}
