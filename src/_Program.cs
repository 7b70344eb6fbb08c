/*
 * Runs batch experiments driven by a parameter file. _Main passes the first argument to
 * EXP_SNacitanimParametru, which applies each '#' line through Params.ReadOrWrite and starts
 * EXP_SpoctiPodleParametru at each "run" line, so parameters set earlier apply to that run. An
 * experiment starts fresh simulations until SurvivedPopulation of them survive or MaxAttempts is
 * reached. During each one, food growth drops every 1000 steps toward a final value, and sampled
 * statistics feed the moving averages. After each attempt, one line of averages goes to Output.f.
 */
using System;
using System.IO;

namespace Beetles
{
    class _Program
    {
        /// <summary>
        /// Only sets the waiting time, the starting and target food growth, and the food energy; no
        /// simulation runs here.
        /// </summary>
        private static void EXP_SpoCtiAVypisVysledky(string Nazev, string Popis,
            int _dobaCekani, double _cilovaUrodnost, int _EnergieZPotravy)
        {
            Params.PregnancyTime = _dobaCekani;
            Params.FoodGlobalGrow = 1;
            Params.FoodGlobalGrowFinal = _cilovaUrodnost;
            Params.EnergyFromFood = _EnergieZPotravy;
        }

        private static void EXP_SpoctiPodleParametru()
        {
            // Last step index. With begin 1000, number 100 and step 10, it is 2000, and the loop
            // runs krok 0 to 2000.
            int KonecStatistik = Params.StatisticsBegin + Params.StatisticsNumber * Params.StatisticsStep;
            Output.PripravNaZapis();
            Output.f = new StreamWriter(Output.NazevPodleDatumCasPopis(Params.ExperimentName));
            try
            {
                Output.f.WriteLine(Params.ExperimentName);
                Output.f.WriteLine(Params.ExperimentDescription);
                Output.f.WriteLine("");

                Params.Write();
                Output.f.WriteLine("start: {0}", DateTime.Now);

                int Prezilo = 0;            // pocet behu celeho programu, ktere se podari (pokud uz chceme sanci na uspech)
                int PocetVsechPokusu = 0;   // pocet vsech pokusu (podarenych i nepodarenych)
                while ((Prezilo < Params.SurvivedPopulation) &&
                    (PocetVsechPokusu < Params.MaxAttempts))
                {
                    PocetVsechPokusu++;
                    // A new Model replaces Model.model and has already taken its first step. The
                    // averaging window equals the number of samples, so an attempt that ends early
                    // prints its line with "<<".
                    Model model = new Model();
                    KlouzavePrumery.Init(Params.StatisticsNumber);

                    // inicializace proměnných používaných v průběhu opakování pokusů
                    Params.FoodGlobalGrow = 1;

                    for (int krok = 0; krok <= KonecStatistik; krok++)
                    {
                        model.Krok();
                        // An attempt counts as dead once at most one beetle is left; the console
                        // shows "V" and the step.
                        if (model.PocetBroucku <= 1)
                        {
                            Console.Write("V{0} ", krok);
                            break;
                        }
                        // The step is added, so it must be negative to lower growth. Example: 1,
                        // -0.1, final 0.5 gives 0.9 at step 1000 and 0.5 at step 5000, after which
                        // the condition is false.
                        if ((krok > 0) && (krok % 1000 == 0) &&
                            (Params.FoodGlobalGrow > Params.FoodGlobalGrowFinal))    // plno jidla, postupně ubírej...
                        {
                            Params.FoodGlobalGrow += Params.FoodGlobalGrowStep;
                            if (Params.FoodGlobalGrow < Params.FoodGlobalGrowFinal)
                            {
                                Params.FoodGlobalGrow = Params.FoodGlobalGrowFinal;      // ale na dané minimum
                            }
                        }
                        // Samples from StatisticsBegin onward, every StatisticsStep steps.
                        if ((krok >= Params.StatisticsBegin) && (krok % Params.StatisticsStep == 0))
                        {
                            oldStatistiky stat = new oldStatistiky();
                            model.PripoctiStatistiky(stat);
                            KlouzavePrumery.Pripocti(model, stat);
                        }
                    }
                    // Uses the same threshold of more than one beetle as the early break.
                    if (model.PocetBroucku > 1)
                    {
                        Prezilo++;
                        Console.WriteLine("end of simulation {0}, individuals: {1}", 
                            PocetVsechPokusu, model.PocetBroucku);
                    }
                    else
                    {
                        Console.Write('.');
                    }
                    // Printed for every attempt, including failed ones.
                    KlouzavePrumery.Vytiskni(model.PocetKroku);
                    if (Params.OutputMotherFatherTable)
                    {
                        // Model.model is the model created for this attempt.
                        Model.model.StatistikaOtcuAMatek(Output.f);
                    }
                }
                Console.WriteLine("End of attempts, from {0} populations {1} survived", PocetVsechPokusu, Prezilo);
            }
            catch (Exception e)
            {
                // An exception ends all remaining attempts, but the finally block still records
                // the end lines.
                Console.WriteLine("{0} Exception caught.", e);
            }
            finally
            {
                Output.Pridej(string.Format("end: {0}\n", DateTime.Now));
                Output.Pridej("----------- the end --------");
                Output.ZapisDoSouboru(Output.NazevPodleDatumCasPopis(Params.ExperimentName));
            }

        }

        /// <summary>
        /// Writes 1000 lines of 100 numbers each to a file path relative to the working directory.
        /// </summary>
        private static void TEST_Soubor()
        {
            StreamWriter f;
            f = new StreamWriter("../../$out.txt");
            for (int i = 0; i < 1000; i++)
            {
                f.Write("Radek {0}: XXXXXXXXXXXXXXXXXXXXXXXXXXX", i);
                for (int j = 0; j < 100; j++)
                {
                    f.Write(" {0}", j);
                }
                f.WriteLine();
            }
            f.Close();
        }

        /// <summary>
        /// Stops at the first '#' line that Params does not recognise, skipping every later line,
        /// runs included. Plain lines other than "run" are ignored.
        /// </summary>
        private static void EXP_SNacitanimParametru(string nm)
        {
            StreamReader f;
            f = new StreamReader(nm);
            while (true)
            {
                string s = f.ReadLine();
                if (s == null)
                {
                    break;
                }
                if (s == "")
                {
                    continue;
                }
                if (s[0] == '#')
                {
                    if (!Params.ReadOrWrite(false, s.Substring(1)))
                    {
                        Console.WriteLine("ERR: Unrecognized parameter: {0}", s);
                        break;
                    }
                    else
                    {
                        Console.WriteLine("OK " + s);
                    }
                }
                else
                {
                    if (s == "run")
                    {
                        EXP_SpoctiPodleParametru();
                    }
                }
            }//End of while
            f.Close();
        }

        internal static void _Main(string[] args)
        {
            // The parameter file path must be the first command-line argument.
            EXP_SNacitanimParametru(args[0]);
        }
    }
}
