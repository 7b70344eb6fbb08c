/*
 * Keeps fixed-size moving averages, each over a circular buffer, and reports them multiplied by
 * ten so that integer arithmetic keeps one decimal place. KlouzavePrumery holds one static average
 * per tracked quantity. Init must run before anything else, because it creates the averages with
 * the window size. Pripocti is then called once per sampling step. It feeds in the population, the
 * flower count and the median of each of several statistics arrays. Vytiskni writes the current
 * averages as one line to Output.f. All of this state is static, so a later Init discards every
 * earlier average.
 */
namespace Beetles
{
    /// <summary>
    /// Klouzavý průměr, vrací průměr posledních velikost naplnění.
    /// </summary>
    class KlouzavyPrumer
    {
        /// <summary>
        /// Circular buffer that holds the last velikost values; posledni marks the slot written
        /// most recently.
        /// </summary>
        private int[] data;
        private int velikost;
        /// <summary>
        /// Number of values stored so far, capped at velikost; it is the divisor of the average.
        /// </summary>
        private int pocet;
        /// <summary>
        /// Running sum of the stored values, kept up to date by each Add instead of being summed
        /// again.
        /// </summary>
        private int soucet;
        private int posledni;
        public int Prumer10;        // průměr ze zadaného vzorku, krát 10  

        public KlouzavyPrumer(int velikost)
        {
            this.velikost = velikost;
            this.data = new int[this.velikost];
            this.pocet = 0;
            this.soucet = 0;
            this.posledni = 0;
            this.Prumer10 = 0;
        }

        public void Add(int hodnota)
        {
            // The index moves on before the write, so the first value lands at index 1 (or 0 when
            // velikost is 1). A velikost of 0 makes this modulo throw.
            posledni = (posledni + 1) % this.velikost;
            if (pocet < velikost)
            {
                pocet++;
            }
            else
            {
                // Once the buffer is full, the slot about to be overwritten holds the oldest
                // value, so that value leaves the sum.
                soucet -= data[posledni];
            }
            data[posledni] = hodnota;
            soucet += hodnota;
            // Example with window 3: adding 4, 5, 6 gives soucet 15 and pocet 3, so Prumer10 is
            // 50. Adding 8 then evicts 4, soucet becomes 19, and Prumer10 is 190/3 = 63,
            // truncated.
            this.Prumer10 = (10 * soucet) / pocet;
        }
    }

    class KlouzavePrumery
    {
        private static int pocet = 100;         // počet, za který se stále získávají další data, než se začne zprůměrňovat
        private static int velikost = 100;      // počet, za který se zprůměrňuje např. 100 posledních měření
        private static KlouzavyPrumer kpPocet;
        private static KlouzavyPrumer kpKytky;
        private static KlouzavyPrumer kpVek;
        private static KlouzavyPrumer kpEnergie;
        private static KlouzavyPrumer kpInvestice;
        private static KlouzavyPrumer kpCena;
        private static KlouzavyPrumer kpPozInvestice;
        private static KlouzavyPrumer kpPrijatelnaCena;

        /// <summary>
        /// Overwrites both static settings. velikost becomes the window, and pocet restarts at
        /// zero, so Vytiskni marks its lines with "&lt;&lt;" until Pripocti has run velikost times.
        /// </summary>
        public static void Init(int pocet)
        {
            KlouzavePrumery.velikost = pocet;
            KlouzavePrumery.pocet = 0;
            kpPocet = new KlouzavyPrumer(pocet);
            kpKytky = new KlouzavyPrumer(pocet);
            kpVek = new KlouzavyPrumer(pocet);
            kpEnergie = new KlouzavyPrumer(pocet);
            kpInvestice = new KlouzavyPrumer(pocet);
            kpCena = new KlouzavyPrumer(pocet);
            kpPozInvestice = new KlouzavyPrumer(pocet);
            kpPrijatelnaCena = new KlouzavyPrumer(pocet);
        }

        /// <summary>
        /// z pole získá percentilejní pole, ze kterého se bude později nabírat,
        /// přidá do odpovídajícího klouzavého průměru hodnotu mediánu
        /// </summary>
        public static void PripoctiMedianStatistiky(KlouzavyPrumer kp, oldStatistiky statistiky, int[] pole)
        {
            // Only the median is used. The other outputs, and these -1 starting values, are
            // discarded.
            int min = -1, p25 = -1, median = -1, p75 = -1, max = -1;
            double avg;
            statistiky.SpoctiPercentily(pole, out p25, out median, out p75, out min, out max, out avg);
            kp.Add(median);
        }

        public static void Pripocti(Model model, oldStatistiky statistiky)
        {
            // Counts the samples, so that Vytiskni can tell whether the window has filled yet.
            pocet++;
            kpPocet.Add(model.PocetBroucku);
            kpKytky.Add(model.mapa.FlowerCount);
            PripoctiMedianStatistiky(kpVek, statistiky, statistiky.Vek);
            PripoctiMedianStatistiky(kpEnergie, statistiky, statistiky.Energie);
            PripoctiMedianStatistiky(kpInvestice, statistiky, statistiky.InvesticeDoDeti);
            PripoctiMedianStatistiky(kpCena, statistiky, statistiky.PozadovanaCena);
            PripoctiMedianStatistiky(kpPozInvestice, statistiky, statistiky.PozadovanaInvesticeDoDeti);
            PripoctiMedianStatistiky(kpPrijatelnaCena, statistiky, statistiky.PrijatelnaCena);
        }

        public static void Vytiskni(int krok)
        {
            // Output.f must already be open; the caller creates it before the simulation runs.
            System.IO.StreamWriter f = Output.f;
            // "<<" flags a line printed while pocet is still below the window size.
            if (pocet < velikost)
            {
                f.Write("<< ");
            }
            f.Write(" Steps: {0,7}", krok);
            // Every printed value is Prumer10, ten times the average: a mean population of 42.5
            // prints as 425.
            f.Write(" Population: {0,3}", kpPocet.Prumer10);
            f.Write(" Food: {0,3}", kpKytky.Prumer10);
            f.Write(" Age: {0,3}", kpVek.Prumer10);
            f.Write(" Energy: {0,3}", kpEnergie.Prumer10);
            f.Write(" Investment: {0,3}", kpInvestice.Prumer10);
            f.Write(" Price: {0,3}", kpCena.Prumer10);
            f.Write(" Requred investment: {0,3}", kpPozInvestice.Prumer10);
            f.Write(" Acceptable price: {0,3}", kpPrijatelnaCena.Prumer10);
            f.WriteLine();
        }
    }
}
