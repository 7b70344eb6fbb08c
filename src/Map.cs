/*
 * Holds a wrapping grid of Fields built from a bitmap, where each pixel's green channel becomes
 * the cell's food growth and a pixel with zero red, green and blue becomes a wall. Neighbour
 * lookups wrap around the edges through the dx/dy tables indexed by direction 0..3. The map keeps
 * beetle, flower and energy totals, draws itself from a strip of icon tiles, and moves beetles and
 * flower layouts to and from text. The constructor loads the file at Params.InputPath plus
 * Params.MapFileName, so those must be set before a Map is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;        

namespace Beetles
{
    public class Map
    {
        public const int NeplatnaHodnota = -1;

        public Bitmap bmpIkony;


        /// <summary>
        /// Direction 0 steps to y-1, 1 to x+1, 2 to y+1 and 3 to x-1; a beetle's smer indexes both
        /// tables.
        /// </summary>
        static int[] dx = { 0, 1, 0, -1 };
        static int[] dy = { -1, 0, 1, 0 };
        const string oddBroucci = "\n";

        public int SizeX;
        public int SizeY;
        Field[,] field;

        /// <summary>
        /// Starts at NeplatnaHodnota (-1) and is reset to it after reloads; it holds a real count
        /// only after ListPOfBeetlesForReevaluatingTotalEnergy has run.
        /// </summary>
        public int BeetleCount = NeplatnaHodnota;
        public int FlowerCount;
        public int TotalEnergy;

        /// <summary>
        /// Walks every cell once, collecting beetles and summing energy: a beetle's energie, or
        /// Params.EnergyFromFood for a food cell without a beetle. BeetleCount is refreshed as a
        /// side effect.
        /// </summary>
        public List<Beetle> ListPOfBeetlesForReevaluatingTotalEnergy()
        {
            List<Beetle> BroucciList = new List<Beetle>();
            TotalEnergy = 0;
            foreach (Field f in field)
                if (f.Beetle != null)
                {
                   BroucciList.Add(f.Beetle);
                   TotalEnergy += f.Beetle.energie;
                }
                else if (f.food)
                    TotalEnergy += Params.EnergyFromFood;
            BeetleCount = BroucciList.Count;
            return BroucciList;
        }

        public WhatCanSee whatTheBeetleSeesInTheDirection(Beetle b, int dSmer) //dsmer = o kolik je to chce otocit proti sobe
        {
            // Adding 4 keeps the index non-negative for dSmer down to -4; for example smer 0 with
            // dSmer -1 gives (0-1+4)%4 = 3, the x-1 direction.
            int s = (b.smer + dSmer + 4) % 4;
            int x = NewX(b.x, s);
            int y = NewY(b.y, s);
            return field[x, y].WhatCanSeeTheBeetle(b);
        }      

        public int NewX(int x, int smer)
        {
            // Adding SizeX before the modulo wraps -1 to the far edge; for example x 0 with smer 3
            // on a 50-wide map gives (0-1+50)%50 = 49.
            return (x + dx[smer]+SizeX) % SizeX;
        }
        public int NewY(int y, int smer)
        {
            return (y + dy[smer]+SizeY) % SizeY;
        }

        /// <summary>
        /// The beetle's own coordinates are updated before the reference moves; the target's beetle
        /// reference is overwritten, and a source cell without a beetle throws
        /// NullReferenceException.
        /// </summary>
        public void Move(int x, int y, int newx, int newy)
        {
            field[x, y].Beetle.x = newx;
            field[x, y].Beetle.y = newy;
            field[newx, newy].Beetle = field[x, y].Beetle;
            field[x, y].Beetle = null;
        }

        /// <summary>
        /// Coordinates outside the grid return null instead of wrapping.
        /// </summary>
        public Beetle BeatleAtField(int x, int y)
        {
            if (x >= 0 && x < field.GetLength(0) && y >= 0 && y < field.GetLength(1))
                return field[x, y].Beetle;
            else
                return null;
        }

        public Beetle BeatleAtPixels(int px, int py)
        {
            // Integer division by the tile size; for example pixel (45, 10) with 20-pixel tiles is
            // cell (2, 0).
            int x = px / sx;
            int y = py / sy;
            return BeatleAtField(x, y);
        }

        public void RemoveBeatleAtField(int x, int y)
        {
            if (x < field.GetLength(0) && y < field.GetLength(1))
                field[x, y].Beetle = null;
        }
        /// <summary>
        /// FlowerCount drops only when food was actually present, so repeated calls on one cell
        /// count once.
        /// </summary>
        public void RemoveFoodAtField(int x, int y)
        {
            if (field[x, y].food)
                FlowerCount--;
            field[x, y].food = false;
        }


        /// <summary>
        /// Field.TryToPlaceTheBeetle refuses walls and occupied cells; on success any food on the
        /// cell is removed and the beetle's coordinates are set to the cell.
        /// </summary>
        public bool TryToPlaceTheBeetle(Beetle b, int x, int y)
        {
            if (x < field.GetLength(0) && y < field.GetLength(1) && field[x, y].TryToPlaceTheBeetle(b))
            {
                RemoveFoodAtField(x, y);
                b.x = x;
                b.y = y;
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Tile size in pixels, shared by drawing, the icon strip offsets and the pixel-to-cell
        /// conversion.
        /// </summary>
        static int sx = 20;
        static int sy = 20;

        public static string SouborNenalezen = "File not found: ";

        /// <summary>
        /// Records the target folder and name in Params, so a later InicializujPodleMapy with a
        /// cleared bitmap reads this file, then saves a copy of the loaded map bitmap there.
        /// </summary>
        public void SaveToFile(string nm)
        {
            Params.InputPath = Path.GetDirectoryName(nm)+Path.DirectorySeparatorChar;
            Params.MapFileName = Path.GetFileName(nm);
            using (Bitmap b = new Bitmap(bitMapa))
                b.Save(Params.InputPath + Params.MapFileName);
        }
        /// <summary>
        /// Beetles are serialised before the reload and placed again afterwards; clearing bitMapa
        /// makes InicializujPodleMapy read the new file. A beetle whose cell is now a wall or
        /// beyond the new size is not placed.
        /// </summary>
        public void LoadFromFile(string nm) 
        {
            string b = BroucciToString ();
            Params.InputPath = Path.GetDirectoryName(nm) + Path.DirectorySeparatorChar;
            Params.MapFileName = Path.GetFileName(nm);
            bitMapa = null;
            InicializujPodleMapy();
            BroucciFromString(b);
        }


        Bitmap bitMapa;
        public void InicializujPodleMapy()
        {

            // An already loaded bitmap is reused, so calling this again rebuilds the grid, with
            // new random beetles, from the same image.
            if (bitMapa == null)
            {
                try
                {
                    using (Stream f = File.OpenRead (Params.InputPath+Params.MapFileName))
                        bitMapa = (Bitmap)Bitmap.FromStream(f);
                }
                catch (Exception)
                {
                    throw new Exception (SouborNenalezen + Params.InputPath + Params.MapFileName);
                }
            }

            SizeX = bitMapa.Width;
            SizeY = bitMapa.Height;
            this.field = new Field[this.SizeX, this.SizeY];
            for (int x = 0; x < this.SizeX; x++)
                for (int y = 0; y < this.SizeY; y++)
                {
                    Color pixel = bitMapa.GetPixel(x, y);
                    int urodnost = pixel.G;
                    // The remainder by 0x1000000 keeps only the low 24 bits, so any alpha with
                    // zero red, green and blue is a wall; this holds for the negative ARGB values
                    // of opaque pixels too.
                    bool prekazka = (pixel.ToArgb()%0x1000000 == 0);
                    this.field[x, y] = new Field(x,y,prekazka,urodnost);
                }

            // A fresh grid invalidates the totals; StepOfFlowers then seeds the first food and
            // counts it.
            BeetleCount = NeplatnaHodnota;
            FlowerCount = 0;
            StepOfFlowers();
        }

        public Map()
        {
            InicializujPodleMapy();
        }

        /// <summary>
        /// The picture is 20 pixels per cell, so a 50 by 40 map gives 1000 by 800 pixels; the
        /// caller owns the returned bitmap.
        /// </summary>
        public Bitmap NakresliObrazek(Beetle vybrany)
        {
            Bitmap pic = new Bitmap(SizeX * sx, SizeY * sy);
            using (Graphics g = Graphics.FromImage(pic))
                DrawYourself(g, vybrany);
            return pic;
        }
        /// <summary>
        /// bmpIkony must be set before drawing; it is read as a horizontal strip of tiles, tile i
        /// starting at x = i * sx.
        /// </summary>
        public void DrawYourself(Graphics g,Beetle vybrany)
        {
            for (int x = 0; x < this.SizeX; x++)
                for (int y = 0; y < this.SizeY; y++)
                {
                    Field f = field[x, y];
                    int chipIndex;  // cislo v ikone od 0..7
                    if (f.wall)
                        chipIndex = 1;
                    else if ( f.Beetle == null )
                        if (f.food)
                            chipIndex = 2;  // jidlo
                        else
                            chipIndex = 0;  // prazdne misto
                    else
                    {
                        if (f.Beetle != null && f.Beetle.Znacka)
                        {
                            // A marked beetle's cell is first filled with its BarvaZnacky colour,
                            // and the tile is drawn over it.
                            Color c = Color.FromArgb(f.Beetle.BarvaZnacky);
                            using (SolidBrush stetec = new SolidBrush(c))
                                g.FillRectangle(stetec, x * sx, y * sy, sx, sy);
                        }
                        // Tiles 3 to 6 follow the beetle's direction 0 to 3.
                        chipIndex = 3 + field[x, y].Beetle.smer;  // kam se dival (3,4,5,6)
                        // A positive ceka overrides the direction with tile 7.
                        if (f.Beetle.ceka > 0)
                            chipIndex = 7; // gravidni sameckove
                    }
                    Rectangle r = new Rectangle(chipIndex * sx, 0, sx, sy);
                    // The copy of the tile is released as soon as it is drawn.
                    using (Bitmap dlazdice = bmpIkony.Clone(r, PixelFormat.Undefined))
                        g.DrawImageUnscaled(dlazdice, x * sx, y * sy);
                }
            // The ellipse is twice the tile size and starts half a tile up and left, so it is
            // centred on the tile; a beetle at cell (3, 2) gives a 40x40 ellipse from (50, 30)
            // centred at (70, 50).
            if (vybrany != null)
            {
                int px = vybrany.x * sx;
                int py = vybrany.y * sy;
                using (SolidBrush stetec = new SolidBrush(Color.FromArgb(128, 0, 0, 255)))
                    g.FillEllipse(stetec, px - sx / 2, py - sy / 2, 2 * sx, 2 * sy);
            }
        }
        
      public void StepOfFlowers()
        {
            foreach (Field f in field)
                if (!f.wall && !f.food && f.Beetle==null)
                {
                    // Food grows on a free cell when Model.RndNext(256) is below foodGrow times
                    // FoodGlobalGrow; with green 200 and FoodGlobalGrow 0.5 the threshold is 100.
                    if (Model.RndNext(256) < f.foodGrow * Params.FoodGlobalGrow)
                    {
                        f.food = true;
                        FlowerCount++;
                    }
                }
        }

        public string BroucciToString( )
        {
            // This call also recomputes TotalEnergy and BeetleCount.
            List<Beetle> bs = ListPOfBeetlesForReevaluatingTotalEnergy();
            string res = "";
            foreach (Beetle b in bs)
                res += b.SaveToString() + oddBroucci;
            return res;            
        }
        public void BroucciFromString(string seznamString)
        {
            // Every current beetle is removed before the text is read.
            List<Beetle> bs = ListPOfBeetlesForReevaluatingTotalEnergy();
            foreach (Beetle b in bs)
                RemoveBeatleAtField(b.x, b.y);
            string[] seznamJednotlivychSetu = seznamString.Split(new string[] { oddBroucci }, StringSplitOptions.None);
            // Because every record ends with the separator, the last split piece must be empty;
            // otherwise Chyby.Assert throws with that piece in the message.
            Chyby.Assert(seznamJednotlivychSetu[seznamJednotlivychSetu.Length - 1] == "", "Posledni radek: " + seznamJednotlivychSetu[seznamJednotlivychSetu.Length - 1]);
            foreach (string setString in seznamJednotlivychSetu)
                if (setString != "")
                {
                    Beetle set = new Beetle(0, 0);
                    set.LoadFromString(setString);
                    // The placement result is not checked, so a record that cannot be placed is
                    // left out of the map.
                    TryToPlaceTheBeetle(set, set.x, set.y);
                }
            BeetleCount = NeplatnaHodnota; // bude se prepocitavat dole
        }

        const char chKytka = 'F';
        const char chNekytka = '.';

        /// <summary>
        /// One character per cell in the order foreach walks a 2D array, with y changing fastest
        /// inside each x; the string length is SizeX * SizeY.
        /// </summary>
        public string KytkyToString()
        {
            string vse = "";
            foreach (Field f in field)
            {
                if (f.food)
                    vse += chKytka;
                else
                    vse += chNekytka;
            }
            return vse;
        }

        public int PocetKytek()
        {
            int p = 0;
            foreach (Field f in field)
                if (f.food)
                    p++;
            return p;
        }

        /// <summary>
        /// An empty string leaves flowers untouched. Otherwise the string needs one character per
        /// cell in KytkyToString's order, and a shorter one throws IndexOutOfRangeException. Any
        /// character other than '.' means food, but a cell holding a beetle keeps its previous food
        /// flag.
        /// </summary>
        public void KytkyFromString(string seznam)
        {
            if (seznam == "")
                return;
            FlowerCount = 0;
            int i = 0;
            foreach (Field f in field)
            {
                if (seznam[i] == chNekytka)
                    f.food = false;
                else
                {
                    if (f.Beetle == null)
                    {
                        f.food = true;
                        FlowerCount++;
                    }
                }
                i++;
            }

        }
    }
}
