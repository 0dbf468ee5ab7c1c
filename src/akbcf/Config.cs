using System;

namespace akbcf {
    /// <summary>
    /// What each special key does, as the values ShowAction reads. Every key starts as 0xffff, "do
    /// nothing"; 0 is never stored, since it marks the Module1.Unmapped fallback.
    /// </summary>
    public class Config {
        /// <summary>
        /// The keys alone (tab 単独).
        /// </summary>
        public class Singles {
            public UInt16 Eject = 0xffff, Alnum = 0xffff, Kana = 0xffff;
        }
        
        /// <summary>
        /// The keys with Fn (tab Fn +).
        /// </summary>
        public class Combinations {
            public UInt16 F1 = 0xffff, F2 = 0xffff, F3 = 0xffff, F4 = 0xffff, F5 = 0xffff, F6 = 0xffff;
            public UInt16 F7 = 0xffff, F8 = 0xffff, F9 = 0xffff, F10 = 0xffff, F11 = 0xffff, F12 = 0xffff;
            public UInt16 Del = 0xffff, Up = 0xffff, Down = 0xffff, Left = 0xffff, Right = 0xffff;
            public UInt16 Eject = 0xffff;
        }
        
        public Singles Alone = new Singles ();
        public Combinations Fn = new Combinations ();
    }
}
