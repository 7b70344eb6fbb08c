/*
 * Simulates beetles whose genome, Gen, holds six mating thresholds and an instruction table
 * indexed by state and by what the beetle sees to its left, ahead and right. Beetle.UdelejKrok
 * charges energy by age, counts down a pregnancy or gives birth, and otherwise looks up an
 * instruction and turns, moves, eats or impregnates the beetle ahead, all through the shared
 * Model.model.mapa. A child's Gen comes from CrossOver of the mother's gen and the father's gen
 * kept at impregnation, then Mutace. Gen and Beetle each serialize and parse text through one
 * method that runs both ways. oldStatistiky prints histogram percentages and percentiles, and the
 * UkazBrouka form draws the selected beetle's table and lets clicks edit it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Beetles
{
    /// <summary>
    /// Genome of one beetle: mating thresholds compared in the Fit methods and the instruction
    /// table read by CoMamDelat.
    /// </summary>
    public class Gen
    {
        /// <summary>
        /// Indexed [state, left view, ahead view, right view], sized MaxStates x 5 x 5 x 5; each
        /// view index is a WhatCanSee value cast to int, matching the order CoMamDelat passes
        /// directions -1, 0 and 1.
        /// </summary>
        public Instruction[, , ,] algorithm;

        /// <summary>
        /// The beetle's own minimum energy to mate, tested in both Fit methods.
        /// </summary>
        public int PotrebnaEnergie;
        /// <summary>
        /// Minimum energy this beetle asks of a partner.
        /// </summary>
        public int PartnerEnergie;
        /// <summary>
        /// Energy a female takes from the father in PrejdiDoJinehoStavu; a male must also hold it
        /// on top of his own PotrebnaEnergie.
        /// </summary>
        public int PozadovanaCena; 
        /// <summary>
        /// Highest PozadovanaCena a male accepts from the female.
        /// </summary>
        public int PrijatelnaCena;
        /// <summary>
        /// Energy the mother gives each child in ZrodPotomka; below it she dies instead of giving
        /// birth.
        /// </summary>
        public int InvesticeDoDeti;
        /// <summary>
        /// Smallest InvesticeDoDeti this beetle demands of the partner.
        /// </summary>
        public int PozadovanaInvesticeDoDeti;

        /// <summary>
        /// Table geometry in pixels: origin, tile size, gap between ahead blocks and gap between
        /// header and cells; DrawAlgorithm and ZmenAlgoritmus must use the same values or clicks
        /// land on the wrong cell.
        /// </summary>
        int x0 = 10, sx = 20, smx = 30, mx = 2;
        int y0 = 10, sy = 20, my = 2;

        /// <summary>
        /// Draws one state's table: for each ahead value a header tile, a row of right-view tiles
        /// and a column of left-view tiles, then a 5x5x5 grid of instruction tiles, then a
        /// translucent circle over the cell the beetle is using now; tiles are cut sx by sy from
        /// the top row of bmpIkony.
        /// </summary>
        public void DrawAlgorithm(Bitmap bmpIkony, Graphics g, /* for current selected beetle */ int stav, int vidiLeft, int vidiPred, int vidiRight)
        {
            /// nakresli algoritmus pro brouka

            int[] blok= { 0, 1, 2, 3 , 7};
            // Only the state in use is drawn; every state would take the same coordinates.
            for (int i=0; i<5; i++)
            {
                // pred
                int ib = blok[i];
                // Each of the five ahead-view blocks is one header cell plus five right-view
                // cells plus a gap: 5*20 + 30 = 130 pixels, so block 2 starts at 10 + 260 =
                // 270.
                int xp = x0 + i* (5*sx + smx);
                // Header tiles sit on the top row.
                int yp = y0;
                // Tile ib of the icon strip starts at x = ib * 20.
                Rectangle source = new Rectangle(ib * sx, 0, sx, sy);
                // The clone exists only to draw one tile and is disposed right after.
                using (Bitmap ikona = bmpIkony.Clone(source, System.Drawing.Imaging.PixelFormat.DontCare))
                    g.DrawImageUnscaled(ikona, xp, yp);

                for (int j = 0; j < 5; j++)
                {
                    // right
                    int jb = blok[j];
                    // Right-view tiles follow the header after an mx gap; block 0, j = 0 lands at
                    // 10 + 20 + 2 = 32.
                    int xp2 = x0 + sx + mx + i * (5 * sx + smx) + j * sx;
                    // They form the second row, y = 30.
                    int yp2 = y0 + sy;
                    Rectangle source2 = new Rectangle(jb * sx, 0, sx, sy);
                    using (Bitmap ikona = bmpIkony.Clone(source2, System.Drawing.Imaging.PixelFormat.DontCare))
                        g.DrawImageUnscaled(ikona, xp2, yp2);

                }
                for (int j = 0; j < 5; j++)
                {
                    // left
                    int jb = blok[j];
                    // Left-view tiles go down the block's first column under the header rows.
                    int xp2 = x0 + i * (5 * sx + smx);
                    // First left-view tile at y = 10 + 40 + 2 = 52, then one row per value.
                    int yp2 = y0 + 2 * sy + my + j * sy;
                    Rectangle source2 = new Rectangle(jb * sx, 0, sx, sy);
                    using (Bitmap ikona = bmpIkony.Clone(source2, System.Drawing.Imaging.PixelFormat.DontCare))
                        g.DrawImageUnscaled(ikona, xp2, yp2);
                }


            }

            // vnitrek - do jakeho stavu prejit
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 5; j++)
                    for (int k = 0; k < 5; k++)
                    {
                        // Prejit do stavu kam?
                        int xp = x0 + sx + mx + j * (5 * sx + smx) + k * sx;
                        // Cell (left i, ahead j, right k) sits at x = 32 + 130j + 20k, y = 52 +
                        // 20i; i = 1, j = 2, k = 3 gives (352, 72).
                        int yp = y0 + 2 * sy + my + i * sy;
                        // Icons for instructions start at tile 8 of the strip, so the
                        // instruction value picks the tile; each tile is sx pixels wide, so
                        // value 2, TurnRight, reads from x = 200.
                        int ib = 8 + (int)algorithm[stav, i, j, k];
                        Rectangle source = new Rectangle(ib * sx, 0, sx, sy);
                        using (Bitmap ikona = bmpIkony.Clone(source, System.Drawing.Imaging.PixelFormat.DontCare))
                            g.DrawImageUnscaled(ikona, xp, yp);
                    }

            // označení pozice v algoritmu
            int posX = x0 + sx + mx + vidiPred * (5 * sx + smx) + vidiRight * sx;
            // Row of the marker comes from the left view, as with i in the grid.
            int posY = y0 + 2 * sy + my + vidiLeft * sy;
            // Alpha 128 keeps the icon under the marker visible.
            using (SolidBrush stetec = new SolidBrush(Color.FromArgb(128, 0, 0, 255)))
                g.FillEllipse(stetec, posX - sx / 2, posY - sy / 2, 2 * sx, 2 * sy);
        }

        /// <summary>
        /// Changes the cell of state stav, the state that DrawAlgorithm shows.
        /// </summary>
        public void ZmenAlgoritmus(int stav, int px, int py, int smer)
        {
            // Hit-tests the click against the same cell rectangles DrawAlgorithm uses; cells do
            // not overlap, so at most one matches, and a click outside every cell changes nothing.
            for (int i = 0; i < 5; i++)
                for (int j = 0; j < 5; j++)
                    for (int k = 0; k < 5; k++)
                    {
                        // Prejit do stavu kam?
                        int xp = x0 + sx + mx + j * (5 * sx + smx) + k * sx;
                        int yp = y0 + 2 * sy + my + i * sy;
                        if (px >= xp && px < xp + sx && py >= yp && py < yp + sy)
                        {  
                            // Must equal the count used when random instructions are drawn, so
                            // cycling stays within the same values.
                            const int InstructionCount = 4;
                            // Adding InstructionCount before the modulo keeps the result
                            // non-negative for smer = -1: value 0 becomes (0 + 4 - 1) % 4 = 3,
                            // while value 3 with smer = 1 wraps to 0.
                            algorithm[stav, i, j, k] = (Instruction)(((int)(algorithm[stav, i, j, k]) + InstructionCount + smer) % InstructionCount);
                            return;
                        }
                    }
        }

        /// <summary>
        /// Builds a random genome: six parameters drawn with bound MaxRandomGenMationParamsSet and
        /// every table cell a random instruction.
        /// </summary>
        public Gen()
        {
            const int InstructionCount = 4;
            PotrebnaEnergie = Model.RndNext(Params.MaxRandomGenMationParamsSet);
            PartnerEnergie = Model.RndNext(Params.MaxRandomGenMationParamsSet); 
            PozadovanaCena  = Model.RndNext(Params.MaxRandomGenMationParamsSet); 
            PrijatelnaCena=Model.RndNext(Params.MaxRandomGenMationParamsSet);

            InvesticeDoDeti=Model.RndNext(Params.MaxRandomGenMationParamsSet);
            PozadovanaInvesticeDoDeti=Model.RndNext(Params.MaxRandomGenMationParamsSet);

            // The random draws still happen before defaults overwrite them, so the random sequence
            // advances the same either way.
            if (Params.IgnoreMatingParams)
                SetMatingParamsByParams();

            // The table size follows Params.MaxStates at construction time.
            algorithm = new Instruction[Params.MaxStates, 5, 5, 5];
            for (int h = 0; h < Params.MaxStates; h++)
                for (int v = 0; v < 5; v++)
                    for (int l = 0; l < 5; l++)
                        for (int p = 0; p < 5; p++)
                            algorithm[h, v, l, p] = (Instruction)Model.RndNext(InstructionCount);
        }

        /// <summary>
        /// One routine for both directions: rw starts empty for saving or holding s for loading,
        /// and the same DoInt calls follow, so the order of calls below is the text format itself
        /// and must stay identical in both directions.
        /// </summary>
        public void SaveToLoadFromString(ref string s, bool save)
        {
            String magic = "GEN: ";
            ReadWrite2String rw = null;
            if (save)
            {
                rw = new ReadWrite2String();
                // The prefix marks a genome record.
                rw.Pridej(magic);
            }
            else
            {
                rw= new ReadWrite2String(s);
                // Drops the prefix by length; unlike the Beetle reader, its text is not compared.
                rw.Uber(magic.Length);
            }

            rw.DoInt(ref PotrebnaEnergie);
            rw.DoInt(ref PartnerEnergie);
            rw.DoInt(ref PozadovanaCena);
            rw.DoInt(ref PrijatelnaCena);

            rw.DoInt(ref InvesticeDoDeti);
            rw.DoInt(ref PozadovanaInvesticeDoDeti);

            // The count of values read or written follows the current Params.MaxStates, so text
            // loads only with the same MaxStates it was saved with.
            for (int h = 0; h < Params.MaxStates; h++)
                for (int v = 0; v < 5; v++)
                    for (int l = 0; l < 5; l++)
                        for (int p = 0; p < 5; p++)
                        {
                            // The enum cell goes through an int temporary because DoInt takes a
                            // ref int.
                            Int32 tmp = (int)algorithm[h, v, l, p];
                            rw.DoInt(ref tmp);
                            algorithm[h, v, l, p] = (Instruction)tmp;
                        }
            // After saving, s holds the whole record.
            s = rw.Buffer;
        }

        /// <summary>
        /// Runs the shared routine in save mode and returns the text.
        /// </summary>
        public string SaveToString()
        {
            string s = "";
            SaveToLoadFromString(ref s, true);
            return s;
        }

        /// <summary>
        /// Runs the shared routine in load mode, overwriting every field and table cell.
        /// </summary>
        public void LoadFromString(string s)
        {
            SaveToLoadFromString(ref s, false);
        }

        /// <summary>
        /// Replaces all six mating parameters with the fixed defaults from Params.
        /// </summary>
        private void SetMatingParamsByParams()
        {
            PotrebnaEnergie = Params.DefaultMatingMinimumEnergy;
            PartnerEnergie = Params.DefaultMatingMinimumPartnerEnergy;
            PozadovanaCena = Params.DefaultMatingRequiredPrice;
            PrijatelnaCena = Params.DefaultMatingAcceptablePrice;

            InvesticeDoDeti = Params.DefaultChildrenInvestment;
            PozadovanaInvesticeDoDeti = Params.DefaultRequiredChildrenInvestment;
        }

        /// <summary>
        /// Fills this genome from parents a and b: each mating parameter comes from either parent
        /// by its own coin flip, the table is a one-point crossover, and Mutace runs last.
        /// </summary>
        public void CrossOver(Gen a, Gen b)
        {
            if (Model.RndNext(2)==0)
                PotrebnaEnergie = a.PotrebnaEnergie;
            else
                PotrebnaEnergie = b.PotrebnaEnergie;

            if (Model.RndNext(2)==0)
                PartnerEnergie = a.PartnerEnergie;
            else
                PartnerEnergie = b.PartnerEnergie;

            if (Model.RndNext(2)==0)
                PozadovanaCena = a.PozadovanaCena;
            else
                PozadovanaCena = b.PozadovanaCena;

            if (Model.RndNext(2) == 0)
                PrijatelnaCena = a.PrijatelnaCena;
            else
                PrijatelnaCena = b.PrijatelnaCena;

            if (Model.RndNext(2) == 0)
                InvesticeDoDeti = a.InvesticeDoDeti;
            else
                InvesticeDoDeti = b.InvesticeDoDeti;

            if (Model.RndNext(2) == 0)
                PozadovanaInvesticeDoDeti = a.PozadovanaInvesticeDoDeti;
            else
                PozadovanaInvesticeDoDeti = b.PozadovanaInvesticeDoDeti;

            // Defaults replace the inherited values, but Mutace below can still shift them.
            if (Params.IgnoreMatingParams)
                SetMatingParamsByParams();

            // The random swap lets either parent supply the leading part of the table; it only
            // reassigns the local parameters.
            if (Model.RndNext(2) == 0)
            {
                Gen p = a; 
                a = b;
                b = p;
            }

            // Cells are counted in h, v, l, p order; with MaxStates 1 there are 125, and
            // pocetZcela = 40 copies cells 0 to 39 from a and 40 to 124 from b.
            int pocetZcela = Model.RndNext(Params.MaxStates * 5 * 5 * 5);
            int pt = 0;
            for (int h = 0; h < Params.MaxStates; h++)
                for (int v = 0; v < 5; v++)
                    for (int l = 0; l < 5; l++)
                        for (int p = 0; p < 5; p++)
                        {
                            if (pt < pocetZcela)
                                algorithm[h, v, l, p] = a.algorithm[h, v, l, p];
                            else
                                algorithm[h, v, l, p] = b.algorithm[h, v, l, p];
                            pt++;
                        }

            // Mutation runs on every child after crossover.
            this.Mutace();
        }

        /// <summary>
        /// Randomly perturbs the genome in place: each parameter and each table cell has its own
        /// mutation draw.
        /// </summary>
        public void Mutace()
        {
            const int InstructionCount = 4;
            // sig is the largest shift one mutation may apply to a parameter.
            int sig = Params.MaxRandomGenMationParamsDiff;            
            
            // The per-mille reading: the change happens when a draw from RndNext(1000) falls below
            // MutationLevel_Params.
            if (Model.RndNext(1000) < Params.MutationLevel_Params)
                PotrebnaEnergie += sig - Model.RndNext(1 + 2*sig);

            if (Model.RndNext(1000) < Params.MutationLevel_Params)
                PartnerEnergie += sig - Model.RndNext(1 + 2 * sig);

            if (Model.RndNext(1000) < Params.MutationLevel_Params)
                PozadovanaCena += sig - Model.RndNext(1 + 2 * sig);

            if (Model.RndNext(1000) < Params.MutationLevel_Params)
                PrijatelnaCena += sig - Model.RndNext(1 + 2 * sig);

            if (Model.RndNext(1000) < Params.MutationLevel_Params)
                InvesticeDoDeti += sig - Model.RndNext(1 + 2 * sig);

            if (Model.RndNext(1000) < Params.MutationLevel_Params)
                PozadovanaInvesticeDoDeti += sig - Model.RndNext(1 + 2 * sig);

            // A mutated cell gets a fresh random instruction, which may equal the old one.
            for (int h = 0; h < Params.MaxStates; h++)
                for (int v = 0; v < 5; v++)
                    for (int l = 0; l < 5; l++)
                        for (int p = 0; p < 5; p++)
                            if (Model.RndNext(1000) < Params.MutationLevel_Algorithm)
                                algorithm[h, v, l, p] = (Instruction)Model.RndNext(InstructionCount);
        }
    }

    
    /// <summary>
    /// One beetle on the map: position, heading, state, energy, life counters, colour mark, genome
    /// and, while pregnant, the father's genome.
    /// </summary>
    public class Beetle
    {
        public int x, y;
        /// <summary>
        /// Heading 0 to 3, kept in range by the modulo turns in UdelejKrok.
        /// </summary>
        public int smer;
        /// <summary>
        /// First index into gen.algorithm, used by CoMamDelat and the table display.
        /// </summary>
        public int stav;
        public int energie;

        public int NalezenaPotrava;
        public int vek; // kolik kroku je brouk stary
        public int ceka; // pokud broukovi zbyva nejaky cas do dospeni
        public int PocetDetiJakoMatka;
        public int PocetDetiJakoOtec;
        public Boolean Znacka; // na znacku dle Params.AllowMatingDifferentMarks
        public int BarvaZnacky;
        public Gen gen;
        /// <summary>
        /// Holds a reference to the father's Gen object set in PrejdiDoJinehoStavu, not a copy;
        /// read by ZrodPotomka and saved only while ceka is non-zero.
        /// </summary>
        Gen genOtce; // predpokladam, ze v jeden okamzik muze brouk byt tehotny jen jednou. U vypoctu gamety by mohl byt problem.
        public Boolean znackaOtce;
        int barvaZnackyOtce;
        /// <summary>
        /// Set when this beetle impregnates b; FitAsTheMaleForBeetle refuses that same b until an
        /// action other than impregnating clears it.
        /// </summary>
        public Beetle WhoWasImpregnatedInTheLastStep;

        /// <summary>
        /// Two-line text shown in the UkazBrouka label.
        /// </summary>
        public string _Popis()
        {
            return "Poloha: " + x + ":" + y + 
                " Smer: " + smer + 
                " Vek: " + vek +
                " Energie: " + energie + 
                " NalezenaPotrava: " + NalezenaPotrava + "\n" +
                "ceka: " + ceka +
                " PocetDetiJakoMatka: " + PocetDetiJakoMatka + 
                " PocetDetiJakoOtec: " + PocetDetiJakoOtec + "\n";
        }


        /// <summary>
        /// Decides whether this beetle can act as male for female b; every listed condition must
        /// hold, and the mating-parameter block is skipped when IgnoreMatingParams is set.
        /// </summary>
        public bool FitAsTheMaleForBeetle(Beetle b)
        {
            // With DistinguishSex, a beetle that has already been a mother never acts as a male.
            if (Params.DistinguishSex && PocetDetiJakoMatka > 0)
                return false;

            // Blocks repeating the same mating on consecutive steps while he keeps facing her.
            if (WhoWasImpregnatedInTheLastStep == b)
                return false;
            
            // He must afford his own threshold plus her price: PotrebnaEnergie 50 and price 30
            // need energie of at least 80.
            if (
                  (b.ceka == 0 || !Params.RecognizePregnancy)
               &&
                 NalezenaPotrava >= Params.MaturityConditionMale && 
                 energie >= gen.PotrebnaEnergie + b.gen.PozadovanaCena
               )
               if (Params.IgnoreMatingParams || ( 
                   b.gen.PozadovanaCena <= gen.PrijatelnaCena &&
                   b.energie >= gen.PartnerEnergie &&
                   energie >= b.gen.PartnerEnergie &&
                   b.gen.InvesticeDoDeti >= gen.PozadovanaInvesticeDoDeti
                  ))
                  return true;

            return false;

        }

        /// <summary>
        /// Decides whether this beetle can act as female for b; true only when every condition
        /// below holds.
        /// </summary>
        public bool FitAsTheFemaleForBeetle(Beetle b)
        {
            // Respektuje-li podminku na porovnavani znacek, muze dojit ke spareni;
            // To plati, kdyz NEpovolime vyber brouka s jinou znackou, nez oba brouci mají.
            if (!Params.AllowMatingDifferentMarks && Znacka && b.Znacka && BarvaZnacky != b.BarvaZnacky)
                return false;

            // With DistinguishSex, a beetle that has already fathered children never acts as a
            // female.
            if (Params.DistinguishSex && PocetDetiJakoOtec > 0)
                return false;

            if (
                b.ceka == 0 &&
                NalezenaPotrava >= Params.MaturityConditionFem && 
                energie >= gen.PotrebnaEnergie
               )
               if (
                   Params.IgnoreMatingParams ||
                       (
                         gen.PozadovanaCena <= b.gen.PrijatelnaCena &&
                         b.energie >= gen.PrijatelnaCena &&
                         b.energie >= gen.PartnerEnergie &&
                         energie >= b.gen.PartnerEnergie &&
                         b.gen.InvesticeDoDeti >= gen.PozadovanaInvesticeDoDeti
                       )
                  )
                   return true;

            return false;            
        }

        /// <summary>
        /// Reads the instruction for the current state and the three views, left (-1), ahead (0)
        /// and right (1), in the table's index order.
        /// </summary>
        private Instruction CoMamDelat()
        {
            // zde se rozhoduje, co delat; na zaklade gen.algorithm
            return
                gen.algorithm[stav,
                    (int)Model.model.mapa.whatTheBeetleSeesInTheDirection(this, -1),
                    (int)Model.model.mapa.whatTheBeetleSeesInTheDirection(this, 0),
                    (int)Model.model.mapa.whatTheBeetleSeesInTheDirection(this, 1)];
        }

        /// <summary>
        /// Counts a child as father only when b was not yet pregnant, matching PrejdiDoJinehoStavu,
        /// which ignores an already pregnant beetle.
        /// </summary>
        private void Impregnuj(Beetle b)
        {
            if (b.ceka == 0)
                PocetDetiJakoOtec++;
            b.PrejdiDoJinehoStavu(this);
            // Kept even when b was already pregnant, so the next step cannot pick b again.
            WhoWasImpregnatedInTheLastStep = b;
        }

        /// <summary>
        /// Female side of mating: stores the father's genome, moves PozadovanaCena of energy from
        /// father to mother and starts the pregnancy countdown; it does nothing while already
        /// pregnant.
        /// </summary>
        public void PrejdiDoJinehoStavu(Beetle otec)
        {			
            if (ceka != 0)
                return;
            genOtce = otec.gen;
            // The price is the mother's gene value; price 30 takes a father from 100 to 70 and a
            // mother from 40 to 70.
            otec.energie = otec.energie - gen.PozadovanaCena;
            // A father left at zero or less is removed from the map, but the mother still receives
            // the full price.
            if (otec.energie <= 0)
                otec.Zhyn();
            energie = energie + gen.PozadovanaCena;
            ceka = Params.PregnancyTime;
            znackaOtce = otec.Znacka;
            barvaZnackyOtce = otec.BarvaZnacky;
        }

        /// <summary>
        /// Removes the beetle from the map and clears the selection if it was selected; callers
        /// keep running after it returns.
        /// </summary>
        private void Zhyn()
        {
            Model.model.mapa.RemoveBeatleAtField(x, y);

            if (this == Model.model.VybranyBroucek)
                Model.model.VybranyBroucek = null;
        }

        /// <summary>
        /// The child's own random genome is fully overwritten by CrossOver.
        /// </summary>
        public void NastavGenSynoviRodicu(Gen a, Gen b)
        {
            gen.CrossOver(a, b);
        }

        /// <summary>
        /// Births a child: the mother dies if she cannot pay her InvesticeDoDeti; otherwise the
        /// child is placed nearby, gets a crossed genome, the investment as energy and a mark mixed
        /// from both parents.
        /// </summary>
        private void ZrodPotomka()
        {
            if (energie < gen.InvesticeDoDeti)
            {
                Zhyn();
                return;
            }

            PocetDetiJakoMatka++;
            // The constructor's random energy and genome are both overwritten below; the random
            // heading stays.
            Beetle potomek = new Beetle(-1, -1);

            bool bylPolozen = false;

            // Searches squares of growing radius 1 to 9; each square is scanned whole, so inner
            // cells are tried again, and the first free cell wins.
            for (int vzdalenost = 1; vzdalenost < 10; vzdalenost++)
            {
                // The flag ends the outer loops, since break only leaves the innermost one.
                if (bylPolozen) break;
                for (int posunX = -vzdalenost; posunX <= vzdalenost; posunX++)
                {
                    if (bylPolozen) break;

                    for (int posunY = -vzdalenost; posunY <= vzdalenost; posunY++)
                    {
                        if (Model.model.mapa.TryToPlaceTheBeetle(
                            potomek,
                            ((x + Model.model.mapa.SizeX )+ posunX) % Model.model.mapa.SizeX,
                            ((y + Model.model.mapa.SizeY )+ posunY) % Model.model.mapa.SizeY
                           ))
                        {
                            bylPolozen = true;
                            Model.model.PocetDeti++;
                            break;
                        }
                    }
                }
            }

            // Genome, energy cost and mark below are applied even when no free cell was found.
            potomek.NastavGenSynoviRodicu(this.gen, this.genOtce);

            // Subtracting the investment can kill the mother; the rest of the method still runs.
            this.energie = this.energie - gen.InvesticeDoDeti;
            if (this.energie <= 0)
            {
                this.Zhyn();
            }
            potomek.energie = gen.InvesticeDoDeti;

            // The child is marked if either parent was marked at conception.
            potomek.Znacka = Znacka || znackaOtce;

            if (potomek.Znacka)
            {
                int r = 0, g = 0, b = 0;
                // Only the RGB parts of the stored ARGB value are used.
                Color c = Color.FromArgb(BarvaZnacky);
                if (Znacka)
                {
                    r += c.R;
                    g += c.G;
                    b += c.B;
                }
                c = Color.FromArgb(barvaZnackyOtce);
                if (znackaOtce)
                {
                    r += c.R;
                    g += c.G;
                    b += c.B;
                }
                // Two marked parents give the channel average: (200, 0, 0) and (0, 0, 100) give
                // (100, 0, 50); one marked parent passes its colour on with full alpha.
                if (Znacka && znackaOtce)
                    c = Color.FromArgb(255, r / 2, g / 2, b / 2);
                else
                    c = Color.FromArgb(255, r, g, b);

                potomek.BarvaZnacky = c.ToArgb();
            }
        }

        /// <summary>
        /// One simulation step: pay the age-based cost, then either wait out a pregnancy, give
        /// birth, or carry out the table's instruction.
        /// </summary>
        public void UdelejKrok()
        {
			vek++; 
            // Cost grows 1 % of EnergyPerStep per step of age, truncated: vek 250 and
            // EnergyPerStep 4 give 3.5 * 4 = 14; checked throws OverflowException instead of
            // wrapping.
            int spotreba = checked((int)((1 + (vek / 100.0)) * Params.EnergyPerStep));
            energie = checked(energie-spotreba); 
            if (energie <= 0)
            {
                Zhyn();
                return;
            }
            // The cap is applied before this step's action, so food eaten below can exceed it
            // until the next step.
            if (energie > Params.EnergyMaxStore)
                energie = Params.EnergyMaxStore;

            // A pregnant beetle does nothing else while counting down.
            if (ceka > 1)
            {
                ceka--;
                return;
            }

            // Birth takes the whole step; ZrodPotomka may have removed the mother.
            if (ceka == 1)
            {
                ZrodPotomka();
                ceka = 0;
                return;
            }
            
            Instruction kam = CoMamDelat();

            switch (kam)
            {
                case Instruction.Forward:
                    // Target cell one step along the heading.
                    int _x = Model.model.mapa.NewX(x, smer);
                    int _y = Model.model.mapa.NewY(y, smer);
                    // Asks again what lies ahead, the same view that chose the instruction.
                    switch (Model.model.mapa.whatTheBeetleSeesInTheDirection(this, 0))
                    {
                        case WhatCanSee.Wall: break;
                        case WhatCanSee.Nothing:
                            // The gain from food is added before the move.
                            Model.model.mapa.Move(x, y, _x, _y);
                            this.WhoWasImpregnatedInTheLastStep = null;
                            break;
                        case WhatCanSee.Food:
                            energie += Params.EnergyFromFood;
                            NalezenaPotrava++;
                            Model.model.mapa.RemoveFoodAtField(_x, _y);
                            Model.model.mapa.Move(x, y, _x, _y);
                            this.WhoWasImpregnatedInTheLastStep = null;
                            break;
                        case WhatCanSee.NonAcceptableBeetle:
                            this.WhoWasImpregnatedInTheLastStep = null;
                            break;
                        case WhatCanSee.AcceptableBeetle:
                            // Mating happens without moving; the male stays in place.
                            Impregnuj(Model.model.mapa.BeatleAtField(_x, _y));
                            break;
                    }
                    break;
                case Instruction.Nothing:
                    this.WhoWasImpregnatedInTheLastStep = null;
                    break;
                case Instruction.TurnLeft:
                    // Adding 3 turns left by one without a negative modulo: 0 becomes 3.
                    smer = (smer + 3) % 4;
                    this.WhoWasImpregnatedInTheLastStep = null;
                    break;
                case Instruction.TurnRight:
                    smer = (smer + 1) % 4;
                    this.WhoWasImpregnatedInTheLastStep = null;
                    break;
            }
        }

        /// <summary>
        /// New beetle at (x, y) with random heading, state 0, random energy bounded by
        /// EnergyInitialValue and a random genome.
        /// </summary>
        public Beetle(int x, int y)
        {
            this.x = x; this.y = y;
            this.smer = Model.RndNext(4);
            this.stav = 0; 
            this.ceka = 0;
            this.energie = Model.RndNext(Params.EnergyInitialValue);

            gen = new Gen();
        }

        /// <summary>
        /// Shared save and load routine: "BEETLE: ", the fields, the own genome text, ")))", then
        /// the father's genome only while pregnant. The field order is the format and must match in
        /// both directions.
        /// </summary>
        public void SaveToLoadFromString(ref string s, bool save)
        {
            String magic = "BEETLE: ";
            ReadWrite2String rw = null;
            // Collects the mode and the buffer before and after the prefix for the read error
            // message.
            string chybovaHlaska = save.ToString();
            if (save)
            {
                rw = new ReadWrite2String();
                rw.Pridej(magic);
            }
            else
            {
                rw = new ReadWrite2String(s);
                chybovaHlaska += magic.Length.ToString();
                chybovaHlaska += "\r\nPRED: " + rw.Buffer;
                string m = rw.Uber(magic.Length);
                // Loading rejects text whose prefix is not exactly the magic.
                if (m != magic)
                    throw new Exception("Magic missing");
                chybovaHlaska += "\r\nPO: " + rw.Buffer;
            }
            try
            {
                // Any failure while reading or writing these fields is replaced by one exception
                // carrying chybovaHlaska.
                rw.DoInt(ref x);
                rw.DoInt(ref y);
                rw.DoInt(ref smer);
                rw.DoInt(ref stav);
                rw.DoInt(ref energie);

                rw.DoInt(ref NalezenaPotrava);
                rw.DoInt(ref vek);
                // ceka comes before the genome text, so loading knows whether a father's genome
                // follows.
                rw.DoInt(ref ceka);
                rw.DoInt(ref PocetDetiJakoMatka);
                rw.DoInt(ref PocetDetiJakoOtec);
                rw.DoBool(ref Znacka);
                rw.DoInt(ref BarvaZnacky);
                rw.DoBool(ref znackaOtce);
                rw.DoInt(ref barvaZnackyOtce);
            }
            catch (Exception)
            {
                throw new Exception("Beetle read error: " + chybovaHlaska);
            }

            if (save)
            {
                rw.Pridej(gen.SaveToString());
                rw.Pridej(")))");
                // The father's genome is written only while pregnant, matching the load branch.
                if (ceka != 0)
                    rw.Pridej(genOtce.SaveToString());
            }
            else
            {
                // After the field reads the buffer holds the rest; text before the first ")))" is
                // this beetle's genome, text after it the father's.
                string r = rw.Buffer;
                int e = r.IndexOf(")))");
                string genTxt = r.Substring(0, e);
                string otceGenTxt = r.Substring(e + ")))".Length);

                gen.LoadFromString(genTxt);
                if (ceka != 0)
                {
                    // A loaded father's genome is a new Gen object, not shared with any living
                    // beetle.
                    if (genOtce == null)
                        genOtce = new Gen();
                    genOtce.LoadFromString(otceGenTxt);
                }
            }
            s = rw.Buffer;
        }

        /// <summary>
        /// Runs the shared routine in save mode and returns the text.
        /// </summary>
        public string SaveToString()
        {
            string s="";
            SaveToLoadFromString(ref s, true);
            return s;
        }

        /// <summary>
        /// Loads fields and genomes, throwing if the prefix or a field cannot be read.
        /// </summary>
        public void LoadFromString(string s)
        {
            SaveToLoadFromString(ref s, false);
        }

        /// <summary>
        /// Edits the table of the current state, the one the display shows.
        /// </summary>
        public void ZmenAlgoritmus(int px, int py, int smer)
        {
            gen.ZmenAlgoritmus(stav, px, py, smer);
        }        

    }


    /// <summary>
    /// Histograms indexed by value, each slot counting how many beetles had that value, with
    /// printing and percentile helpers.
    /// </summary>
    class oldStatistiky
    {
        public int PocetBroucku;
        public int PocetKytek;
        public int Krok;
        public double Urodnost;
        public int CelkovaEnergie;

        public int[] Energie = new int[100000];
        public int[] Vek = new int[50000];
        public int[] InvesticeDoDeti = new int[2000];
        public int[] PozadovanaInvesticeDoDeti = new int[2000];
        public int[] PozadovanaCena = new int[2000];
        public int[] PrijatelnaCena = new int[2000];
        public int[] PotrebnaEnergie = new int[2000];
        public int[] PartnerEnergie = new int[2000];
        public int[] PocetDetiJakoMatka = new int[10000];
        public int[] PocetDetiJakoOtec = new int[10000];

        /// <summary>
        /// Prints the name and then, for values 0 to 1000, each slot's truncated percentage of the
        /// total: 3 of 7 prints 42.
        /// </summary>
        public void VytiskniPole(string nazev, int[] pole)
        {
            Output.f.Write("{0}, ", nazev);
            int soucet = 0;
            for (int i = 0; i < pole.Length; i++)
                soucet += pole[i];
            // An empty histogram divides by 1 and prints zeros instead of failing.
            if (soucet == 0) soucet = 1;
            // Reads slots 0 to 1000, so every array passed needs at least 1001 slots; all shown
            // arrays have 2000 or more.
            for (int i = 0; i <= 1000; i++)
            {
                Output.f.Write("{0}, ", 100 * pole[i] / soucet);
            }
            Output.f.WriteLine();
        }
        public void Vytiskni()
        {
            Output.f.WriteLine("Pocet jedincu: {0}", PocetBroucku);
            Output.f.WriteLine("Pocet kytek: {0}", PocetKytek);
            VytiskniPole("Energie", Energie);
            VytiskniPole("InvesticeDoDeti", InvesticeDoDeti);
            VytiskniPole("PozadovanaInvesticeDoDeti", PozadovanaInvesticeDoDeti);
            VytiskniPole("PozadovanaCena", PozadovanaCena);
            VytiskniPole("PrijatelnaCena", PrijatelnaCena);
            VytiskniPole("PotrebnaEnergie", PotrebnaEnergie);
            VytiskniPole("PartnerEnergie", PartnerEnergie);
            VytiskniPole("PocetDetiJakoMatka", PocetDetiJakoMatka);
            VytiskniPole("PocetDetiJakoOtec", PocetDetiJakoOtec);
        }

        /// <summary>
        /// Treats pole as a histogram: mean is the count-weighted index, percentiles are the first
        /// index where the cumulative share reaches 25, 50 and 75 %, min and max the first and last
        /// non-empty index.
        /// </summary>
        public void SpoctiPercentily(int[] pole, out int i25, out int i50, out int i75, out int min, out int max, out double prumer)
        {
            // With an empty histogram min and the percentiles stay -1, max 0 and mean 0.
            min = -1; max = 0;
            double kumul = 0;

            i25 = -1; i50 = -1; i75 = -1;

            int soucet = 0;
            int soucin = 0;
            for(int i=0; i<pole.Length; i++)
            {
                soucet = soucet + pole[i];
                soucin = soucin + pole[i]*i;
            }
            if (soucet == 0) soucet = 1;
            prumer = (double)soucin / soucet;
            // With pole[2] = 1 and pole[5] = 3: mean (2 + 15) / 4 = 4.25; the share reaches 0.25
            // at 2, so i25 = 2, and 1.0 at 5, so i50 = i75 = 5.
            for (int i = 0; i < pole.Length; i++)
            {
                if (pole[i] > 0)
                {
                    kumul += (double)pole[i] / (double)soucet;
                    max = i;
                    if (min == -1) min = i;
                    if (i25 == -1 && kumul >= 0.25) i25 = i;
                    if (i50 == -1 && kumul >= 0.50) i50 = i;
                    if (i75 == -1 && kumul >= 0.75) i75 = i;
                }
            }
        }
    }


    /// <summary>
    /// Beetle window: the selected beetle's description and its algorithm table, where a left or
    /// right click on a cell changes that cell's instruction; marks the beetle with a colour.
    /// </summary>
    class UkazBrouka : Form
    {
        /// <summary>
        /// Main window, redrawn after the mark changes.
        /// </summary>
        FHLAVNI hlavni;
        /// <summary>
        /// Beetle shown now, or null; the click handlers act on it.
        /// </summary>
        Beetle broucek;
        Label popis;
        PictureBox algoritmus;
        Button oznacit;
        Button odznacit;

        public UkazBrouka(FHLAVNI hlavni)
        {
            this.hlavni = hlavni;
            Text = "Beetle";
            ClientSize = new Size(700, 280);
            popis = new Label();
            popis.SetBounds(5, 5, 690, 40);
            oznacit = new Button();
            oznacit.Text = "Mark...";
            oznacit.SetBounds(5, 48, 75, 24);
            oznacit.Click += Oznacit_Click;
            odznacit = new Button();
            odznacit.Text = "Unmark";
            odznacit.SetBounds(85, 48, 75, 24);
            odznacit.Click += Odznacit_Click;
            algoritmus = new PictureBox();
            // Same size as the bitmap Ukaz draws; the image is shown unscaled at the top left, so
            // click coordinates equal bitmap coordinates for ZmenAlgoritmus.
            algoritmus.SetBounds(0, 76, 700, 200);
            algoritmus.MouseClick += Algoritmus_MouseClick;
            Controls.AddRange(new Control[] { popis, oznacit, odznacit, algoritmus });
        }

        /// <summary>
        /// Shows the beetle as it is now, or none when it is null.
        /// </summary>
        public void Ukaz(Beetle b)
        {
            broucek = b;
            // The mark buttons only work with a beetle, so their handlers can use broucek
            // directly.
            oznacit.Enabled = odznacit.Enabled = b != null;
            if (b == null)
            {
                popis.Text = "No beetle selected.";
                algoritmus.Image = null;
                return;
            }
            popis.Text = b._Popis();
            Map mapa = ENGINE.model.mapa;
            // A new bitmap on every call reflects the beetle's current state and views.
            Bitmap pic = new Bitmap(700, 200);
            Graphics g = Graphics.FromImage(pic);
            // The marker shows the cell for what the beetle sees now on the map.
            b.gen.DrawAlgorithm(mapa.bmpIkony, g, b.stav,
                (int)mapa.whatTheBeetleSeesInTheDirection(b, -1),
                (int)mapa.whatTheBeetleSeesInTheDirection(b, 0),
                (int)mapa.whatTheBeetleSeesInTheDirection(b, 1));
            g.Dispose();
            algoritmus.Image = pic;
        }

        private void Algoritmus_MouseClick(object sender, MouseEventArgs e)
        {
            if (broucek == null)
                return;
            // Left click cycles the cell's instruction forward, right click backward; other
            // buttons change nothing but still redraw.
            if (e.Button == MouseButtons.Left)
                broucek.ZmenAlgoritmus(e.X, e.Y, 1);
            else if (e.Button == MouseButtons.Right)
                broucek.ZmenAlgoritmus(e.X, e.Y, -1);
            Ukaz(broucek);
        }

        /// <summary>
        /// Stores the chosen colour as ARGB and marks the beetle, which ZrodPotomka passes on to
        /// children.
        /// </summary>
        private void Oznacit_Click(object sender, EventArgs e)
        {
            ColorDialog d = new ColorDialog();
            if (d.ShowDialog(this) == DialogResult.OK)
            {
                broucek.Znacka = true;
                broucek.BarvaZnacky = d.Color.ToArgb();
                hlavni.PrekresliVse();
            }
        }

        /// <summary>
        /// Only the flag is cleared; the colour stays stored but ZrodPotomka ignores it while the
        /// flag is false.
        /// </summary>
        private void Odznacit_Click(object sender, EventArgs e)
        {
            broucek.Znacka = false;
            hlavni.PrekresliVse();
        }
    }
}
