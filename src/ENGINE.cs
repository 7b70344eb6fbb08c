/*
 * A static facade holds the one shared model and routes UI actions to it: setup, stepping with an
 * optional undo snapshot, selection, unmarking and restarts. NactiNeboVytvorModel must run first,
 * since every other member uses model.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Drawing;

namespace Beetles {
    static class ENGINE {
        /// <summary>
        /// Snapshot from before the last batch of steps; an empty value means there is nothing for
        /// ObnovZeZalohy to restore.
        /// </summary>
        public static String zaloha = "";
        public static Model model;

        public static void NactiNeboVytvorModel() {
            model = new Model();
            try {
                model.mapa.bmpIkony = new Bitmap(Params.InputPath + "__ikony.bmp");
            } catch (Exception) {
                // The new message appends the missing file's path, and the original exception is
                // not kept.
                throw new Exception(Map.SouborNenalezen + Params.InputPath + "__ikony.bmp");
            };
            // Pixels of this teal colour become transparent in the icons.
            model.mapa.bmpIkony.MakeTransparent(Color.FromArgb(255, 0, 128, 128));
        }

        public static void __Run() {
        }

        public static void VykonejKroky(Int32 kolik) {
            // One snapshot per call, so undo reverts the whole batch, e.g. all 10 steps of
            // VykonejKroky(10).
            if (Params.AllowUndo)
                zaloha = model.SaveToString();
            else
                zaloha = "";
            for (Int32 a = 0; a < kolik; a++) {
                model.Krok();
                // Stops early once no beetles remain; statistics are still written afterwards.
                if (model.PocetBroucku == 0) break;
            }
            FHLAVNI.fstatistiky.ZapisStatistikyPokudZaskrtnuto();
        }

        public static void VyberBrouckaNaXY(Int32 x, Int32 y) {
            model.VyberBrouckaNaXY(x, y);
        }
        public static void ObnovZeZalohy() {
            if (zaloha != "")
                model.LoadFromString(zaloha);
        }

        public static void ZrusVsechnyZnacky() {
            // Both marks are cleared on each beetle this list returns.
            List<Beetle> seznam = model.mapa.ListPOfBeetlesForReevaluatingTotalEnergy();
            foreach (Beetle bro in seznam) {
                bro.Znacka = false;
                bro.znackaOtce = false;
            };
        }
        public static void RESTART_InicializujBrouckyAKytky() {
            model.InicializujBrouckyAKytky();
        }
        public static void RESTART_ZnovuAJinak() {
            model.NovyPokus();
        }
    };
};
