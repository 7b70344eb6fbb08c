/*
 * Throws an Exception carrying the message if the condition fails, else returns true.
 */
using System;

namespace Beetles
{
    public static class Chyby
    {
        public static bool Assert(bool podminka, string message)
        {
            if (!podminka)
                throw new Exception(message);
            return true;
        }
    }
}
