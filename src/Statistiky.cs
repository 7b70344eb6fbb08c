/*
 * Gathers statistics rows as semicolon-separated CSV in a temporary file and copies them to a
 * named file on demand. Params.StatisticsMask picks the columns. Its group 0 covers the count
 * columns in JakPocty; each later group covers the six Jak aggregates of one Udaje entry. The
 * header and the rows both read the mask, so they agree only if it is unchanged between them.
 * NaplnUdaje_a_JakPocty must run first, ResetBuffer opens the file with its header,
 * ZapisStatistikyDoBuferru appends rows, and SaveToFile copies them out.
 */
using System;
using System.IO;

namespace Beetles
{
    public class Statistiky
    {
        /// <summary>
        /// Relative to the working directory. ResetBuffer truncates it, so rows from before a reset
        /// are lost.
        /// </summary>
        private const string tempFileName = "$$stats$$";
        /// <summary>
        /// Entries are separated by '~'. Index c matches the code c that Model.PoleHodnot accepts.
        /// </summary>
        public static 
            string
            sUdaje = "Počet~Věk~Energie~Počet dětí jako matka~Počet dětí jako otec~Počet dětí celkem~Energie potřebná~Energie požadovaná~Investice matek~Investice matek požadovaná~Investice otců~Investice otců přijatelná";
        public static string[] Udaje;
        /// <summary>
        /// This order matches the ref outputs of Model.UdajeZPole: min, max, avg, then the 25th,
        /// 50th and 75th percentiles.
        /// </summary>
        public static string[] Jak = {"MIN", "MAX", "AVG", "25%", "50%", "75%"};
        public static string sPocetKroku = "Počet kroků";
        
        /// <summary>
        /// The first five entries follow the out order of PocetBrouckuPodleZnacek; the sixth, food,
        /// comes from PocetKytek.
        /// </summary>
        public static string sJakPocty = "Broučci~Čekající~Značka 1~Značka 2~Bez značky~Potrava";
        public static string[] JakPocty;

        public static void NaplnUdaje_a_JakPocty()
        {
            Udaje = sUdaje.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);
            JakPocty = sJakPocty.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public static void ResetBuffer()
        {
            if (streamKamPisu != null)
            {
                streamKamPisu.Close();
            }
            streamKamPisu = new StreamWriter(tempFileName);
            streamKamPisu.WriteLine(_HlavickyStatistik());
        }

        /// <summary>
        /// názvy sloupců na zápis statistik do uzávěrečného csvčka
        /// </summary>
        public static string _HlavickyStatistik()
        {
            NastavAZkontrolujKtereStatistiky();
            string sep = ";";
            // Example: with mask groups "XX...." and "X.....", the header starts "Počet
            // kroků;Počet/Broučci;Počet/Čekající;Věk/MIN;". The mask needs one group for every
            // Udaje entry, or cb[c] throws.
            string retval = sPocetKroku + sep;
            for (int c=0; c<Udaje.Length; c++)
            {
                string[] J;
                if (c == 0)
                {
                    J = JakPocty;
                }
                else
                {
                    J = Jak;
                }
                for (int j = 0; j < J.Length; j++)
                {
                    if (cb[c][j] == chYes)
                    {
                        retval += Udaje[c] + "/" + J[j] + sep;
                    }
                }
            }
            return retval;
        }//end of _HlavickyStatistik

        public static char chYes = 'X', chNo = '.';
        public static char chOddelovacParametru = '|';

        /// <summary>
        /// StatisticsMask holds one '|'-separated group per Udaje entry, with 'X' for each enabled
        /// variant. Every group needs 6 characters; shorter groups make the indexing throw.
        /// </summary>
        private static void NastavAZkontrolujKtereStatistiky()
        {
            cb = Params.StatisticsMask.Split(chOddelovacParametru);
        }

        /// <summary>
        /// Placeholder, replaced each time a header or a row is built.
        /// </summary>
        private static string[] cb = { "" };

        /// <summary>
        /// zápis aktuálních statistik do uzávěrečného csvčka
        /// </summary>
        public static string _ZapisStatistiky()
        {
            NastavAZkontrolujKtereStatistiky();
            string sep = ";";
            string retval = Model.model.PocetKroku.ToString() + sep;
            int[] celkemEtc;
            int i;
            // The count query runs only when at least one of the first five count columns is
            // enabled; the food column is checked separately.
            if ((cb[0][0] == chYes) || (cb[0][1] == chYes) || (cb[0][2] == chYes) || (cb[0][3] == chYes) || (cb[0][4] == chYes))
            {
                celkemEtc = new int[5];
                Model.model.PocetBrouckuPodleZnacek(Params.StatisticsMarkColor1, 
                    Params.StatisticsMarkColor2,
                    out celkemEtc[0], out celkemEtc[1], out celkemEtc[2], out celkemEtc[3], out celkemEtc[4]);
                for (i = 0; i < 5; i++)
                {
                    if (cb[0][i] == chYes)
                    {
                        retval += celkemEtc[i].ToString() + sep;
                    }
                }
            }
            if (cb[0][5] == chYes)
            {
                retval += Model.model.PocetKytek().ToString() + sep;
            }

            for (int fce = 1; fce < Udaje.Length; fce++)
            {
                // Groups with no 'X' skip the value array and its sort entirely.
                bool JeAlespoJednaBarva = false;
                for (int j = 0; j < Jak.Length; j++)
                {
                    if (cb[fce][j] == chYes)
                    {
                        JeAlespoJednaBarva = true;
                        break;
                    }
                }
                if (JeAlespoJednaBarva)
                {
                    int[] pole = Model.model.PoleHodnot(fce);
                    int[] udaje = new int[Jak.Length];
                    Model.model.UdajeZPole(ref pole, ref udaje[0], ref udaje[1], ref udaje[2],
                        ref udaje[3], ref udaje[4], ref udaje[5]);
                    for (int j = 0; j < Jak.Length; j++)
                    {
                        if (cb[fce][j] == chYes)
                        {
                            retval += udaje[j].ToString() + sep;
                        }
                    }
                }
            }
            return retval;
        }


        static StreamWriter streamKamPisu = null;
        static string CRLF = "" + (char)13 + (char)10;

        public static void ZapisStatistikyDoBuferru()
        {
            // ResetBuffer must have opened the writer first; Model.Skript_run does that on its
            // first call.
            streamKamPisu .WriteLine(_ZapisStatistiky());
        }

        /// <summary>
        /// Closing flushes the buffer before it is copied. The writer is then reopened in append
        /// mode, also when the copy fails, so later rows continue the same file.
        /// </summary>
        public static void SaveToFile(string FileName)
        {
            streamKamPisu.Close();        
            try
            {
                using (StreamReader f = new StreamReader(tempFileName))
                using (StreamWriter f_out = new StreamWriter(FileName))
                while (!f.EndOfStream)
                {
                    string s = f.ReadLine();
                    f_out.WriteLine(s);
                }
            }
            finally
            {
                streamKamPisu = new StreamWriter(tempFileName, true);
            }
        }
    }

}
