/*
 * One grid cell with wall and food flags, a food-growth value and at most one beetle; it reports
 * what an observer sees there and accepts a beetle only when the cell is free.
 */
namespace Beetles
{
    public class Field
    {
        public bool food;
        public int foodGrow;
        public bool wall;
        public Beetle Beetle;

        /// <summary>
        /// The first matching check decides, so food is reported ahead of a wall or a beetle on the
        /// same cell.
        /// </summary>
        public WhatCanSee WhatCanSeeTheBeetle(Beetle observer)
        {
            if (food)
                return WhatCanSee.Food;
            if (wall)
                return WhatCanSee.Wall;
            if (this.Beetle == null)
                return WhatCanSee.Nothing;
            // Acceptable needs both checks: the observer fit as male for the occupant, and the
            // occupant fit as female for the observer.
            if (observer.FitAsTheMaleForBeetle(this.Beetle) && this.Beetle.FitAsTheFemaleForBeetle(observer) )
                return WhatCanSee.AcceptableBeetle;
            else 
                return WhatCanSee.NonAcceptableBeetle;
        }
        public bool TryToPlaceTheBeetle(Beetle b)
        {
            if (!wall && this.Beetle == null)
            {
                this.Beetle = b;
                return true;
            }
            else 
                return false;
        }

        public Field(int x, int y, bool zed, int urodnost)
        {
            wall = zed;
            foodGrow = urodnost;
            if (!wall)
            {
                if (Model.RndNext(100) < Params.BeetlesPercent)
                    Beetle = new Beetle(x, y);
                else
                    Beetle = null;
            }
        }


    }
}
