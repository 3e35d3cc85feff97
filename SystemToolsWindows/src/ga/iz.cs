namespace ga
{
    /// <summary>
    /// Hidden string table: the duplicate finder's property names, formats, preview extensions and icons.
    /// Its data is not in the source, so the cache starts empty and the lookup gives a token made only from the slot
    /// number ("s&lt;slot&gt;"), cached like a decoded entry. A slot follows from the accessor's name: each letter counts
    /// A=0, a=1, B=2 ... z=51, and a two-letter name is first * 52 + second.
    /// </summary>
    internal static partial class iz
    {
        /// <summary>
        /// Slots run 0 to 514, and eX reads the last one (e = 9, X = 46, so 9 * 52 + 46 = 514); an
        /// accessor past it needs a larger array.
        /// </summary>
        private static readonly string[] cache = new string[515];

        /// <summary>
        /// The token is stored before it is returned, so later calls through the same accessor find
        /// it in the cache; slot 422 gives "s422".
        /// </summary>
        private static string lookup(int slot) => cache[slot] = "s" + slot;

        /// <summary>
        /// E counts 8 and D counts 6, so 8 * 52 + 6 = 422; each line below is one slot higher, the
        /// lower-case letter right after its upper-case one.
        /// </summary>
        public static string ED() => cache[422] ?? lookup(422);
        public static string Ed() => cache[423] ?? lookup(423);
        public static string EE() => cache[424] ?? lookup(424);
        public static string Ee() => cache[425] ?? lookup(425);
        public static string EF() => cache[426] ?? lookup(426);
        public static string Ef() => cache[427] ?? lookup(427);
        public static string EG() => cache[428] ?? lookup(428);
        public static string Eg() => cache[429] ?? lookup(429);
        public static string EH() => cache[430] ?? lookup(430);
        public static string Eh() => cache[431] ?? lookup(431);
        public static string EI() => cache[432] ?? lookup(432);
        public static string Ei() => cache[433] ?? lookup(433);
        public static string EJ() => cache[434] ?? lookup(434);
        public static string Ej() => cache[435] ?? lookup(435);
        public static string EK() => cache[436] ?? lookup(436);
        public static string Ek() => cache[437] ?? lookup(437);
        public static string EL() => cache[438] ?? lookup(438);
        public static string El() => cache[439] ?? lookup(439);
        public static string EM() => cache[440] ?? lookup(440);
        public static string Em() => cache[441] ?? lookup(441);
        public static string EN() => cache[442] ?? lookup(442);
        public static string En() => cache[443] ?? lookup(443);
        public static string EO() => cache[444] ?? lookup(444);
        public static string Eo() => cache[445] ?? lookup(445);
        public static string EP() => cache[446] ?? lookup(446);
        public static string Ep() => cache[447] ?? lookup(447);
        public static string EQ() => cache[448] ?? lookup(448);
        public static string Eq() => cache[449] ?? lookup(449);
        public static string ER() => cache[450] ?? lookup(450);
        public static string Er() => cache[451] ?? lookup(451);
        public static string ES() => cache[452] ?? lookup(452);
        public static string Es() => cache[453] ?? lookup(453);
        public static string ET() => cache[454] ?? lookup(454);
        public static string Et() => cache[455] ?? lookup(455);
        public static string EU() => cache[456] ?? lookup(456);
        public static string Eu() => cache[457] ?? lookup(457);
        public static string EV() => cache[458] ?? lookup(458);
        public static string Ev() => cache[459] ?? lookup(459);
        public static string EW() => cache[460] ?? lookup(460);
        public static string Ew() => cache[461] ?? lookup(461);
        public static string EX() => cache[462] ?? lookup(462);
        public static string Ex() => cache[463] ?? lookup(463);
        public static string EY() => cache[464] ?? lookup(464);
        public static string Ey() => cache[465] ?? lookup(465);
        public static string EZ() => cache[466] ?? lookup(466);
        public static string Ez() => cache[467] ?? lookup(467);
        /// <summary>
        /// Lower-case e counts 9, so eA starts at 9 * 52 = 468, right after Ez (8 * 52 + 51 = 467).
        /// </summary>
        public static string eA() => cache[468] ?? lookup(468);
        public static string ea() => cache[469] ?? lookup(469);
        public static string eB() => cache[470] ?? lookup(470);
        public static string eb() => cache[471] ?? lookup(471);
        public static string eC() => cache[472] ?? lookup(472);
        public static string ec() => cache[473] ?? lookup(473);
        public static string eD() => cache[474] ?? lookup(474);
        public static string ed() => cache[475] ?? lookup(475);
        public static string eE() => cache[476] ?? lookup(476);
        public static string ee() => cache[477] ?? lookup(477);
        public static string eF() => cache[478] ?? lookup(478);
        public static string ef() => cache[479] ?? lookup(479);
        public static string eG() => cache[480] ?? lookup(480);
        public static string eg() => cache[481] ?? lookup(481);
        public static string eH() => cache[482] ?? lookup(482);
        public static string eh() => cache[483] ?? lookup(483);
        public static string eI() => cache[484] ?? lookup(484);
        public static string ei() => cache[485] ?? lookup(485);
        public static string eJ() => cache[486] ?? lookup(486);
        public static string ej() => cache[487] ?? lookup(487);
        public static string eK() => cache[488] ?? lookup(488);
        public static string ek() => cache[489] ?? lookup(489);
        public static string eL() => cache[490] ?? lookup(490);
        public static string el() => cache[491] ?? lookup(491);
        public static string eM() => cache[492] ?? lookup(492);
        public static string em() => cache[493] ?? lookup(493);
        public static string eN() => cache[494] ?? lookup(494);
        public static string en() => cache[495] ?? lookup(495);
        public static string eO() => cache[496] ?? lookup(496);
        public static string eo() => cache[497] ?? lookup(497);
        public static string eP() => cache[498] ?? lookup(498);
        public static string ep() => cache[499] ?? lookup(499);
        public static string eQ() => cache[500] ?? lookup(500);
        public static string eq() => cache[501] ?? lookup(501);
        public static string eR() => cache[502] ?? lookup(502);
        public static string er() => cache[503] ?? lookup(503);
        public static string eS() => cache[504] ?? lookup(504);
        public static string es() => cache[505] ?? lookup(505);
        public static string eT() => cache[506] ?? lookup(506);
        public static string et() => cache[507] ?? lookup(507);
        public static string eU() => cache[508] ?? lookup(508);
        public static string eu() => cache[509] ?? lookup(509);
        public static string eV() => cache[510] ?? lookup(510);
        public static string ev() => cache[511] ?? lookup(511);
        public static string eW() => cache[512] ?? lookup(512);
        public static string ew() => cache[513] ?? lookup(513);
        public static string eX() => cache[514] ?? lookup(514);
    }
}
