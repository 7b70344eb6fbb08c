/*
 * Holds the simulation state: a Map of beetles and flowers, the step counter, a selected beetle
 * and a shared static Random. The static field model points to the instance built most recently,
 * and the statistics and script code reach the simulation through it. Krok advances one step. With
 * a fixed seed it first reseeds from RandomSeed plus the step number, so each step draws the same
 * numbers again after a load. It then lets each listed beetle act, grows the flowers and marks the
 * cached beetle count stale. Other members gather histograms, counts and sorted percentiles for
 * Statistiky, and ProvedSkript runs a text script of run, restart, reset and save commands.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Drawing;

namespace Beetles
{
    class Model
    {
        /// <summary>
        /// The two end markers divide the text made by SaveToString; LoadFromString searches for
        /// the same strings.
        /// </summary>
        private const string oddKonecBroucku = "</broucci>";
        private const string oddKonecPoctuKroku = "</PocetKroku>";
        public static Random Rnd;
        public Map mapa = null;
        public static Model model;

        /// <summary>
        /// Cached full picture. Null means it must be drawn again, which is why ZrusCelyObraz and
        /// VyberBrouckaNaXY clear it.
        /// </summary>
        public Bitmap CelyObraz = null;

        public void ZrusCelyObraz()
        {
            CelyObraz = null;
        }

        public int PocetKroku = 0;
        public int PocetDeti = 0;

        public static int RndNext(int max)
        {
            return Rnd.Next(max);
        }

        public int PocetBroucku
        {
            get
            {
                // Krok leaves BeetleCount at NeplatnaHodnota, so the map's list method is called
                // before the count is read.
                if (mapa.BeetleCount == Map.NeplatnaHodnota)
                {
                    mapa.ListPOfBeetlesForReevaluatingTotalEnergy();
                }
                return mapa.BeetleCount;
            }
        }

        private Beetle vybranyBroucek = null;
        public Beetle VybranyBroucek
        {
            get
            {
                return vybranyBroucek;
            }
            set
            {
                vybranyBroucek = value;
            }
        }

        public void VyberBrouckaNaXY(int x, int y)
        {
            // The picture depends on the selected beetle, so the cache is dropped and the next
            // NakresliCelyObraz draws it again.
            vybranyBroucek = mapa.BeatleAtPixels(x, y);
            this.CelyObraz = null;
        }

        public void NakresliCelyObraz()
        {
            CelyObraz = mapa.NakresliObrazek(vybranyBroucek);
        }


        public void NakresliSe(Graphics g)
        {
            this.mapa.DrawYourself(g, vybranyBroucek);
        }
        
        public Model()
        {
            // Set before the Map is built and before the first step, so any code that reaches
            // Model.model during construction sees this instance.
            model = this;

            InitRnd();

            this.mapa = new Map();
            
            // The constructor already takes the first step, so PocetKroku is 1 afterwards.
            Krok();

            vybranyBroucek = null;
        }

        /// <summary>
        /// Format: step count, step-end marker, beetles, beetle-end marker, then flowers only when
        /// UndoFlowers is set. LoadFromString splits on the same markers, so the order must match.
        /// </summary>
        public string SaveToString()
        {
            string retval;
            retval = PocetKroku.ToString() + oddKonecPoctuKroku;
            retval += mapa.BroucciToString();
            retval += oddKonecBroucku;
            if (Params.UndoFlowers)
            {
                retval += mapa.KytkyToString();
            }
            return retval;
        }

        public void LoadFromString(string seznam)
        {
            int i;
            // Expects the text from SaveToString. The step count is restored first, then the
            // beetles, then whatever follows the beetle marker; that part is empty when
            // UndoFlowers was off. A missing marker makes IndexOf return -1 and Substring throw.
            i = seznam.IndexOf(oddKonecPoctuKroku);
            PocetKroku = int.Parse(seznam.Substring(0, i));
            seznam = seznam.Substring(i + oddKonecPoctuKroku.Length);
            i = seznam.IndexOf(oddKonecBroucku);
            mapa.BroucciFromString(seznam.Substring(0, i));
            mapa.KytkyFromString(seznam.Substring(i + oddKonecBroucku.Length));
        }

        public void InitRnd()
        {
            if (Params.RandomSeed == -1)
            {
                Rnd = new Random();
            }
            else
            {
                // Each step gets its own deterministic seed: with RandomSeed 7, step 12 uses
                // Random(19).
                Rnd = new Random(Params.RandomSeed + PocetKroku);
            }
        }

        public void Krok()
        {
            // Incremented before reseeding, so step n always runs with seed RandomSeed + n.
            PocetKroku++;

            {
                if (Params.RandomSeed != -1)
                {
                    InitRnd();
                }
            }


            // Beetles act in the order of this list, each once per step.
            List<Beetle> l = mapa.ListPOfBeetlesForReevaluatingTotalEnergy();
            foreach (Beetle b in l)
            {
                b.UdelejKrok();
            }
            mapa.StepOfFlowers();
            // The beetles may have changed during the step, so the count is marked invalid and
            // PocetBroucku works it out again on its next read.
            mapa.BeetleCount = Map.NeplatnaHodnota;
        }

        /// <summary>
        /// Increments a histogram bucket. Negative values count in the first bucket and values past
        /// the last bucket in the last one.
        /// </summary>
        private void Pripocti(int[] pole, int hodnota)
        {
            if (hodnota < 0)
            {
                hodnota = 0;
            }
            else
            {
                if (hodnota >= pole.Length)
                {
                    hodnota = pole.Length - 1;
                }
            }
            pole[hodnota]++;
        }

        public void PripoctiStatistiky(oldStatistiky statistiky)
        {
            // Fills histograms in which each array index is a value; Pripocti clamps values that
            // fall outside an array.
            List<Beetle> l = mapa.ListPOfBeetlesForReevaluatingTotalEnergy();
            int n = l.Count;
            statistiky.PocetBroucku = n;
            statistiky.Krok = PocetKroku;
            statistiky.PocetKytek = Model.model.mapa.FlowerCount;
            statistiky.CelkovaEnergie = Model.model.mapa.TotalEnergy;
            statistiky.Urodnost = Params.FoodGlobalGrow;
            foreach (Beetle b in l)
            {
                Pripocti(statistiky.Energie, b.energie);
                Pripocti(statistiky.Vek, b.vek);
                Pripocti(statistiky.PocetDetiJakoMatka, b.PocetDetiJakoMatka);
                Pripocti(statistiky.PocetDetiJakoOtec, b.PocetDetiJakoOtec);
                Pripocti(statistiky.InvesticeDoDeti, b.gen.InvesticeDoDeti);
                Pripocti(statistiky.PozadovanaInvesticeDoDeti, b.gen.PozadovanaInvesticeDoDeti);
                Pripocti(statistiky.PozadovanaCena, b.gen.PozadovanaCena);
                Pripocti(statistiky.PrijatelnaCena, b.gen.PrijatelnaCena);
                Pripocti(statistiky.PotrebnaEnergie, b.gen.PotrebnaEnergie);
                Pripocti(statistiky.PartnerEnergie, b.gen.PartnerEnergie);
            }
        }

        public void StatistikaOtcuAMatek(StreamWriter f)
        {
            List<Beetle> l = mapa.ListPOfBeetlesForReevaluatingTotalEnergy();
            Hashtable Pocetnosti = new Hashtable();
            string klic;
            foreach (Beetle b in l)
            {
                // The key joins the two child counts: a beetle with 2 children as mother and 0 as
                // father adds to "2,0".
                klic = b.PocetDetiJakoMatka + "," + b.PocetDetiJakoOtec;
                // A Hashtable returns null for a missing key, so the first occurrence stores 1.
                if (Pocetnosti[klic] == null)
                {
                    Pocetnosti[klic] = 1;
                }
                else
                {
                    Pocetnosti[klic] = (int)Pocetnosti[klic] + 1;
                }
            }
            f.WriteLine("------- Counts of occurencies: <childrens as mother>, <childrens as father>, <count>");
            // Keys come out in Hashtable order, not sorted.
            foreach (string k in Pocetnosti.Keys)
            {
                f.WriteLine("{0}, {1}", k, Pocetnosti[k]);
            }
            f.WriteLine("------- Counts of occurencies: <childrens as mother>, <childrens as father>, <count>");
        } 

        public void InicializujBrouckyAKytky()
        {
            // Restarts from step 0: reseeds, rebuilds the beetles and flowers from the map, and
            // then Krok makes step 1.
            model.PocetKroku = 0;
            model.InitRnd();
            mapa.InicializujPodleMapy();
            model.Krok();
        }

        public void NovyPokus()
        {
            // A fresh unseeded Random draws a new RandomSeed, and InitRnd reseeds from it, so a
            // restarted run can be repeated from the stored seed.
            Rnd = new Random();
            Params.RandomSeed = RndNext(int.MaxValue);
            InicializujBrouckyAKytky();
        }

        public void PocetBrouckuPodleZnacek(int barva1, int barva2, 
            out int Celkem, out int Cekajici, out int Znacka1, out int Znacka2, out int BezZnacky)
        {
            Celkem = 0;
            Cekajici = 0;
            Znacka1 = 0;
            Znacka2 = 0;
            BezZnacky = 0;
            List<Beetle> l = mapa.ListPOfBeetlesForReevaluatingTotalEnergy();
            for (int i = 0; i < l.Count; i++)
            {
                Beetle b = l[i];
                // A marked beetle is counted in Znacka1 or Znacka2 only when its colour matches.
                // Other colours count in neither; if barva1 equals barva2, it counts in both.
                if (b.Znacka)
                {
                    if (b.BarvaZnacky == barva1)    Znacka1++;
                    if (b.BarvaZnacky == barva2)    Znacka2++;
                }
                else
                {
                    BezZnacky++;
                }
                // Waiting beetles are counted apart from the marks, so Cekajici overlaps the other
                // counts.
                if (b.ceka != 0)
                {
                    Cekajici++;
                }
            }
            Celkem = l.Count;
        }

        /// <summary>
        /// Each code from 1 to 11 selects the quantity at the same index in Statistiky.Udaje; any
        /// other code leaves every entry 0.
        /// </summary>
        public int[] PoleHodnot(int Udaj)
        {
            List<Beetle> l = mapa.ListPOfBeetlesForReevaluatingTotalEnergy();
            int[] pole = new int[l.Count];
            for (int i = 0; i < l.Count; i++)
            {
                switch (Udaj)
                {
                    case 1:
                        pole[i] = l[i].vek;
                        break;
                    case 2:
                        pole[i] = l[i].energie;
                        break;
                    case 3:
                        pole[i] = l[i].PocetDetiJakoMatka;
                        break;
                    case 4:
                        pole[i] = l[i].PocetDetiJakoOtec;
                        break;
                    case 5:
                        pole[i] = l[i].PocetDetiJakoMatka + l[i].PocetDetiJakoOtec;
                        break;
                    case 6:
                        pole[i] = l[i].gen.PotrebnaEnergie;
                        break;
                    case 7:
                        pole[i] = l[i].gen.PartnerEnergie;
                        break;
                    case 8:
                        pole[i] = l[i].gen.InvesticeDoDeti;
                        break;
                    case 9:
                        pole[i] = l[i].gen.PozadovanaInvesticeDoDeti;
                        break;
                    case 10:
                        pole[i] = l[i].gen.PozadovanaCena;
                        break;
                    case 11:
                        pole[i] = l[i].gen.PrijatelnaCena;
                        break;
                }

            }
            return pole;
        }

        public void UdajeZPole(ref int[] pole, ref int min, ref int max, ref int avg, 
            ref int p25, ref int p50, ref int p75)
        {
            int l;
            // Sorts the caller's array in place. Percentiles are picked by index without
            // interpolation: for 10 values, p25 is pole[2], p50 is pole[5] and p75 is pole[7], and
            // avg is the truncated integer mean. An empty array sets all six results to -1.
            Array.Sort(pole);
            l = pole.Length;
            if (l > 0)
            {
                min = pole[ 0];
                max = pole[l - 1];
                p25 = pole[l / 4];
                p50 = pole[l / 2];
                p75 = pole[ 3 * l / 4];
                int sum = 0;
                foreach(int i in pole)
                {
                    sum += i;
                }
                avg = sum / l;
            }
            else
            {
                min = max = p25 = p50 = p75 = avg = -1;
            }
        }

        public int PocetKytek()
        {
            return mapa.PocetKytek();
        }

        /// <summary>
        /// On the first run, creates the model and opens a fresh statistics buffer. It then writes
        /// a row every StatisticsStep steps and stops early once no beetle is left.
        /// </summary>
        private static void Skript_run(int kolik)
        {
            if (Model.model == null)
            {
                Model.model = new Model();
                Statistiky.ResetBuffer();
            }
            for (int i = 0; i < kolik; i++)
            {
                model.Krok();
                if ((model.PocetKroku % Params.StatisticsStep) == 0)
                {
                    Statistiky.ZapisStatistikyDoBuferru();
                }
                if (model.PocetBroucku == 0)
                {
                    break;
                }
            }
        }

        private static string JmenoSouboruSParametry(string maska)
        {
            string retval;
            // In the mask, {0} is the current time and {1} the step count. Every character listed
            // in nepovoleneZnaky is then replaced by '_', so "12:30" becomes "12_30".
            retval = string.Format(maska, DateTime.Now.ToString(), Model.model.PocetKroku);
            string nepovoleneZnaky = ".:/<> !?";
            char nahrada = '_';
            for (int i=0; i<retval .Length; i++)
            {
                if (nepovoleneZnaky .IndexOf(retval[i]) != -1)
                {
                    retval = retval.Substring(0, i) + nahrada + retval.Substring(i + 1);
                }
            }
            return retval;
        }

        /// <summary>
        /// Skips empty lines and hands '#' lines to Params. Every other line is split on spaces,
        /// and its first word picks a command; unknown commands are ignored. restart and reset act
        /// on Model.model, which Skript_run creates on the first run.
        /// </summary>
        public static void ProvedSkript(string jmenoSouboru)
        {
            using (StreamReader f = new StreamReader(jmenoSouboru))
            while (!f.EndOfStream)
            {
                string s = f.ReadLine();
                if (s == "")
                {
                    continue;
                }
                if (s[0] == '#')
                {
                    Params.ZpracujRadek(s);
                    continue;
                }
                const char oddelovac = ' ';
                string[] pole;
                pole = s.Split(new char[] { oddelovac }, StringSplitOptions.RemoveEmptyEntries);
                if ((pole.Length >= 2) && (pole[0] == "run"))
                {
                    Skript_run(int.Parse(pole[1]));
                }else
                    if ((pole.Length >= 1) && (pole[0] == "restart"))
                    {
                        model.NovyPokus();
                    }else
                        if ((pole.Length >= 1) && (pole[0] == "reset"))
                        {
                            model.InicializujBrouckyAKytky();
                        }else
                            if ((pole.Length >= 2) && (pole[0] == "save_params"))
                            {
                                // The same argument serves as the file name mask and, when it is
                                // a number, as the step count for the run that follows.
                                Params.SaveToFile(JmenoSouboruSParametry(pole[1]) + ".par");
                                int kolik;
                                if (int.TryParse(pole[1], out kolik))
                                    Skript_run(kolik);
                            }else
                                if ((pole.Length >= 2) && (pole[0] == "save_stats"))
                                {
                                    Statistiky.SaveToFile(JmenoSouboruSParametry(pole[1]) + ".csv");
                                }else
                                    if ((pole.Length >= 1) && (pole[0] == "reset_stats"))
                                    {
                                        Statistiky.ResetBuffer();
                                    }
            }
        }
    }
}
