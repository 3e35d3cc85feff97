/*
 * Returns strings from a fixed block of slots in the ezy array of the partial class ati, one
 * parameterless static accessor per slot. Each accessor reads its own slot first, and only when
 * that slot is null does it call ezz with the slot number and two more integers, returning
 * whatever ezz gives back. Slot numbers rise by one from KK (1060) to Nv (1395), so the 336
 * accessors cover that whole range without skipping a slot. The second argument of each call is
 * always the previous call's second argument plus its third argument, so the pairs form one
 * unbroken run from 26972 to 39997. Nothing in this file writes to ezy, so whether a later call
 * reaches ezz again depends on code elsewhere in ati.
 */
namespace aga
{
  internal partial class ati
  {
    /// <summary>
    /// The ?? operator means ezz is called only when slot 1060 is null; a non-null value in the
    /// slot is returned without calling ezz. 26972 is the start of the run of second arguments, and
    /// 26972 + 26 = 26998, which is exactly the second argument Kk uses.
    /// </summary>
    public static string KK() => ati.ezy[1060] ?? ati.ezz(1060, 26972, 26);

    /// <summary>
    /// Kk differs from KK only in letter case. C# treats the two as separate members, so renaming
    /// one to match the other would clash with it or break its callers. Kk reads slot 1061, one
    /// past KK.
    /// </summary>
    public static string Kk() => ati.ezy[1061] ?? ati.ezz(1061, 26998, 19);

    /// <summary>
    /// Like every accessor here, KL passes ezz the same number it used to index ezy (1062). If one
    /// of the two numbers is edited, the other must be changed to match, or the accessor leaves the
    /// pattern the rest of the file follows.
    /// </summary>
    public static string KL() => ati.ezy[1062] ?? ati.ezz(1062, 27017, 54);

    public static string Kl() => ati.ezy[1063] ?? ati.ezz(1063, 27071, 55);

    public static string KM() => ati.ezy[1064] ?? ati.ezz(1064, 27126, 16);

    public static string Km() => ati.ezy[1065] ?? ati.ezz(1065, 27142, 22);

    /// <summary>
    /// KN's third argument, 119, is one of the larger ones in this block. The chain still holds:
    /// 27164 + 119 = 27283, the second argument of Kn.
    /// </summary>
    public static string KN() => ati.ezy[1066] ?? ati.ezz(1066, 27164, 119);

    public static string Kn() => ati.ezy[1067] ?? ati.ezz(1067, 27283, 25);

    public static string KO() => ati.ezy[1068] ?? ati.ezz(1068, 27308, 35);

    public static string Ko() => ati.ezy[1069] ?? ati.ezz(1069, 27343, 14);

    public static string KP() => ati.ezy[1070] ?? ati.ezz(1070, 27357, 20);

    public static string Kp() => ati.ezy[1071] ?? ati.ezz(1071, 27377, 91);

    /// <summary>
    /// Inserting an accessor in the middle of the file would need its own slot and its own (second,
    /// third) pair. Without shifting the following calls, the pair would overlap a neighbour's run.
    /// For example, KQ covers 27468 plus 13, up to 27481, where Kq begins.
    /// </summary>
    public static string KQ() => ati.ezy[1072] ?? ati.ezz(1072, 27468, 13);

    public static string Kq() => ati.ezy[1073] ?? ati.ezz(1073, 27481, 21);

    public static string KR() => ati.ezy[1074] ?? ati.ezz(1074, 27502, 17);

    public static string Kr() => ati.ezy[1075] ?? ati.ezz(1075, 27519, 21);

    public static string KS() => ati.ezy[1076] ?? ati.ezz(1076, 27540, 98);

    public static string Ks() => ati.ezy[1077] ?? ati.ezz(1077, 27638, 24);

    public static string KT() => ati.ezy[1078] ?? ati.ezz(1078, 27662, 61);

    /// <summary>
    /// Kt has one of the shortest runs in this stretch: 27723 + 10 = 27733, which KU then uses as
    /// its second argument.
    /// </summary>
    public static string Kt() => ati.ezy[1079] ?? ati.ezz(1079, 27723, 10);

    public static string KU() => ati.ezy[1080] ?? ati.ezz(1080, 27733, 15);

    public static string Ku() => ati.ezy[1081] ?? ati.ezz(1081, 27748, 24);

    public static string KV() => ati.ezy[1082] ?? ati.ezz(1082, 27772, 53);

    public static string Kv() => ati.ezy[1083] ?? ati.ezz(1083, 27825, 52);

    public static string KW() => ati.ezy[1084] ?? ati.ezz(1084, 27877, 20);

    public static string Kw() => ati.ezy[1085] ?? ati.ezz(1085, 27897, 20);

    public static string KX() => ati.ezy[1086] ?? ati.ezz(1086, 27917, 43);

    public static string Kx() => ati.ezy[1087] ?? ati.ezz(1087, 27960, 42);

    public static string KY() => ati.ezy[1088] ?? ati.ezz(1088, 28002, 43);

    public static string Ky() => ati.ezy[1089] ?? ati.ezz(1089, 28045, 9);

    /// <summary>
    /// KZ (slot 1090) and Kz (slot 1091) have third arguments of 8 and 7. So 28054 + 8 gives Kz's
    /// 28062, and 28062 + 7 gives kA's 28069.
    /// </summary>
    public static string KZ() => ati.ezy[1090] ?? ati.ezz(1090, 28054, 8);

    public static string Kz() => ati.ezy[1091] ?? ati.ezz(1091, 28062, 7);

    /// <summary>
    /// The second letter of the names wraps around here, from K-prefixed to k-prefixed names. The
    /// slot numbers are unaffected and keep counting up by one, from 1091 to 1092.
    /// </summary>
    public static string kA() => ati.ezy[1092] ?? ati.ezz(1092, 28069, 27);

    public static string ka() => ati.ezy[1093] ?? ati.ezz(1093, 28096, 26);

    public static string kB() => ati.ezy[1094] ?? ati.ezz(1094, 28122, 86);

    public static string kb() => ati.ezy[1095] ?? ati.ezz(1095, 28208, 71);

    public static string kC() => ati.ezy[1096] ?? ati.ezz(1096, 28279, 19);

    public static string kc() => ati.ezy[1097] ?? ati.ezz(1097, 28298, 20);

    public static string kD() => ati.ezy[1098] ?? ati.ezz(1098, 28318, 20);

    public static string kd() => ati.ezy[1099] ?? ati.ezz(1099, 28338, 12);

    public static string kE() => ati.ezy[1100] ?? ati.ezz(1100, 28350, 71);

    public static string ke() => ati.ezy[1101] ?? ati.ezz(1101, 28421, 72);

    public static string kF() => ati.ezy[1102] ?? ati.ezz(1102, 28493, 99);

    /// <summary>
    /// kf has a third argument of 100, which moves the chain from 28592 to 28692. That is exactly
    /// kG's second argument.
    /// </summary>
    public static string kf() => ati.ezy[1103] ?? ati.ezz(1103, 28592, 100);

    public static string kG() => ati.ezy[1104] ?? ati.ezz(1104, 28692, 80);

    public static string kg() => ati.ezy[1105] ?? ati.ezz(1105, 28772, 81);

    public static string kH() => ati.ezy[1106] ?? ati.ezz(1106, 28853, 58);

    public static string kh() => ati.ezy[1107] ?? ati.ezz(1107, 28911, 20);

    public static string kI() => ati.ezy[1108] ?? ati.ezz(1108, 28931, 23);

    public static string ki() => ati.ezy[1109] ?? ati.ezz(1109, 28954, 36);

    public static string kJ() => ati.ezy[1110] ?? ati.ezz(1110, 28990, 34);

    public static string kj() => ati.ezy[1111] ?? ati.ezz(1111, 29024, 50);

    public static string kK() => ati.ezy[1112] ?? ati.ezz(1112, 29074, 12);

    public static string kk() => ati.ezy[1113] ?? ati.ezz(1113, 29086, 26);

    public static string kL() => ati.ezy[1114] ?? ati.ezz(1114, 29112, 8);

    /// <summary>
    /// kl's 137 is one of the larger gaps in the chain: 29120 + 137 = 29257, matching kM.
    /// </summary>
    public static string kl() => ati.ezy[1115] ?? ati.ezz(1115, 29120, 137);

    public static string kM() => ati.ezy[1116] ?? ati.ezz(1116, 29257, 37);

    public static string km() => ati.ezy[1117] ?? ati.ezz(1117, 29294, 13);

    public static string kN() => ati.ezy[1118] ?? ati.ezz(1118, 29307, 13);

    public static string kn() => ati.ezy[1119] ?? ati.ezz(1119, 29320, 10);

    public static string kO() => ati.ezy[1120] ?? ati.ezz(1120, 29330, 22);

    public static string ko() => ati.ezy[1121] ?? ati.ezz(1121, 29352, 14);

    public static string kP() => ati.ezy[1122] ?? ati.ezz(1122, 29366, 16);

    public static string kp() => ati.ezy[1123] ?? ati.ezz(1123, 29382, 45);

    public static string kQ() => ati.ezy[1124] ?? ati.ezz(1124, 29427, 22);

    /// <summary>
    /// kq passes 155. So 29449 + 155 = 29604, which is kR's second argument. The chain keeps the
    /// same rule no matter how large the third argument is.
    /// </summary>
    public static string kq() => ati.ezy[1125] ?? ati.ezz(1125, 29449, 155);

    public static string kR() => ati.ezy[1126] ?? ati.ezz(1126, 29604, 24);

    public static string kr() => ati.ezy[1127] ?? ati.ezz(1127, 29628, 91);

    public static string kS() => ati.ezy[1128] ?? ati.ezz(1128, 29719, 126);

    public static string ks() => ati.ezy[1129] ?? ati.ezz(1129, 29845, 12);

    /// <summary>
    /// kT has a third argument of 7, one of the smallest, so its run ends at 29857 + 7 = 29864. kt
    /// starts there.
    /// </summary>
    public static string kT() => ati.ezy[1130] ?? ati.ezz(1130, 29857, 7);

    public static string kt() => ati.ezy[1131] ?? ati.ezz(1131, 29864, 20);

    public static string kU() => ati.ezy[1132] ?? ati.ezz(1132, 29884, 35);

    public static string ku() => ati.ezy[1133] ?? ati.ezz(1133, 29919, 14);

    public static string kV() => ati.ezy[1134] ?? ati.ezz(1134, 29933, 39);

    public static string kv() => ati.ezy[1135] ?? ati.ezz(1135, 29972, 10);

    public static string kW() => ati.ezy[1136] ?? ati.ezz(1136, 29982, 16);

    public static string kw() => ati.ezy[1137] ?? ati.ezz(1137, 29998, 63);

    public static string kX() => ati.ezy[1138] ?? ati.ezz(1138, 30061, 17);

    public static string kx() => ati.ezy[1139] ?? ati.ezz(1139, 30078, 80);

    public static string kY() => ati.ezy[1140] ?? ati.ezz(1140, 30158, 15);

    public static string ky() => ati.ezy[1141] ?? ati.ezz(1141, 30173, 15);

    public static string kZ() => ati.ezy[1142] ?? ati.ezz(1142, 30188, 32);

    public static string kz() => ati.ezy[1143] ?? ati.ezz(1143, 30220, 37);

    /// <summary>
    /// The case pattern moves on to the L/l names at slot 1144. The chain stays continuous across
    /// the boundary: kz's 30220 + 37 = 30257, which is LA's second argument.
    /// </summary>
    public static string LA() => ati.ezy[1144] ?? ati.ezz(1144, 30257, 24);

    public static string La() => ati.ezy[1145] ?? ati.ezz(1145, 30281, 19);

    public static string LB() => ati.ezy[1146] ?? ati.ezz(1146, 30300, 82);

    public static string Lb() => ati.ezy[1147] ?? ati.ezz(1147, 30382, 99);

    /// <summary>
    /// LC uses 104, so 30481 + 104 = 30585, which is where Lc starts.
    /// </summary>
    public static string LC() => ati.ezy[1148] ?? ati.ezz(1148, 30481, 104);

    public static string Lc() => ati.ezy[1149] ?? ati.ezz(1149, 30585, 82);

    public static string LD() => ati.ezy[1150] ?? ati.ezz(1150, 30667, 23);

    public static string Ld() => ati.ezy[1151] ?? ati.ezz(1151, 30690, 17);

    public static string LE() => ati.ezy[1152] ?? ati.ezz(1152, 30707, 16);

    public static string Le() => ati.ezy[1153] ?? ati.ezz(1153, 30723, 85);

    public static string LF() => ati.ezy[1154] ?? ati.ezz(1154, 30808, 12);

    public static string Lf() => ati.ezy[1155] ?? ati.ezz(1155, 30820, 19);

    public static string LG() => ati.ezy[1156] ?? ati.ezz(1156, 30839, 67);

    public static string Lg() => ati.ezy[1157] ?? ati.ezz(1157, 30906, 30);

    public static string LH() => ati.ezy[1158] ?? ati.ezz(1158, 30936, 13);

    public static string Lh() => ati.ezy[1159] ?? ati.ezz(1159, 30949, 22);

    /// <summary>
    /// LI passes 125, taking the chain from 30971 to 31096 for Li.
    /// </summary>
    public static string LI() => ati.ezy[1160] ?? ati.ezz(1160, 30971, 125);

    public static string Li() => ati.ezy[1161] ?? ati.ezz(1161, 31096, 34);

    public static string LJ() => ati.ezy[1162] ?? ati.ezz(1162, 31130, 14);

    public static string Lj() => ati.ezy[1163] ?? ati.ezz(1163, 31144, 32);

    /// <summary>
    /// LK's 112 gives 31176 + 112 = 31288, Lk's second argument.
    /// </summary>
    public static string LK() => ati.ezy[1164] ?? ati.ezz(1164, 31176, 112);

    public static string Lk() => ati.ezy[1165] ?? ati.ezz(1165, 31288, 9);

    public static string LL() => ati.ezy[1166] ?? ati.ezz(1166, 31297, 31);

    public static string Ll() => ati.ezy[1167] ?? ati.ezz(1167, 31328, 53);

    public static string LM() => ati.ezy[1168] ?? ati.ezz(1168, 31381, 21);

    public static string Lm() => ati.ezy[1169] ?? ati.ezz(1169, 31402, 26);

    public static string LN() => ati.ezy[1170] ?? ati.ezz(1170, 31428, 35);

    public static string Ln() => ati.ezy[1171] ?? ati.ezz(1171, 31463, 61);

    public static string LO() => ati.ezy[1172] ?? ati.ezz(1172, 31524, 18);

    public static string Lo() => ati.ezy[1173] ?? ati.ezz(1173, 31542, 13);

    public static string LP() => ati.ezy[1174] ?? ati.ezz(1174, 31555, 22);

    public static string Lp() => ati.ezy[1175] ?? ati.ezz(1175, 31577, 23);

    public static string LQ() => ati.ezy[1176] ?? ati.ezz(1176, 31600, 23);

    public static string Lq() => ati.ezy[1177] ?? ati.ezz(1177, 31623, 26);

    public static string LR() => ati.ezy[1178] ?? ati.ezz(1178, 31649, 26);

    public static string Lr() => ati.ezy[1179] ?? ati.ezz(1179, 31675, 35);

    public static string LS() => ati.ezy[1180] ?? ati.ezz(1180, 31710, 11);

    public static string Ls() => ati.ezy[1181] ?? ati.ezz(1181, 31721, 61);

    public static string LT() => ati.ezy[1182] ?? ati.ezz(1182, 31782, 15);

    /// <summary>
    /// Lt has a third argument of 5, so its run ends at 31802, which is LU's second argument.
    /// </summary>
    public static string Lt() => ati.ezy[1183] ?? ati.ezz(1183, 31797, 5);

    public static string LU() => ati.ezy[1184] ?? ati.ezz(1184, 31802, 45);

    public static string Lu() => ati.ezy[1185] ?? ati.ezz(1185, 31847, 67);

    public static string LV() => ati.ezy[1186] ?? ati.ezz(1186, 31914, 11);

    public static string Lv() => ati.ezy[1187] ?? ati.ezz(1187, 31925, 49);

    public static string LW() => ati.ezy[1188] ?? ati.ezz(1188, 31974, 84);

    public static string Lw() => ati.ezy[1189] ?? ati.ezz(1189, 32058, 60);

    public static string LX() => ati.ezy[1190] ?? ati.ezz(1190, 32118, 86);

    public static string Lx() => ati.ezy[1191] ?? ati.ezz(1191, 32204, 19);

    public static string LY() => ati.ezy[1192] ?? ati.ezz(1192, 32223, 80);

    public static string Ly() => ati.ezy[1193] ?? ati.ezz(1193, 32303, 17);

    /// <summary>
    /// LZ has a third argument of 6: 32320 + 6 = 32326, matching Lz.
    /// </summary>
    public static string LZ() => ati.ezy[1194] ?? ati.ezz(1194, 32320, 6);

    public static string Lz() => ati.ezy[1195] ?? ati.ezz(1195, 32326, 20);

    /// <summary>
    /// At slot 1196 the names switch to a lower-case first letter. The slot count carries on
    /// without a gap.
    /// </summary>
    public static string lA() => ati.ezy[1196] ?? ati.ezz(1196, 32346, 79);

    public static string la() => ati.ezy[1197] ?? ati.ezz(1197, 32425, 39);

    public static string lB() => ati.ezy[1198] ?? ati.ezz(1198, 32464, 40);

    public static string lb() => ati.ezy[1199] ?? ati.ezz(1199, 32504, 36);

    public static string lC() => ati.ezy[1200] ?? ati.ezz(1200, 32540, 37);

    public static string lc() => ati.ezy[1201] ?? ati.ezz(1201, 32577, 39);

    public static string lD() => ati.ezy[1202] ?? ati.ezz(1202, 32616, 40);

    public static string ld() => ati.ezy[1203] ?? ati.ezz(1203, 32656, 51);

    public static string lE() => ati.ezy[1204] ?? ati.ezz(1204, 32707, 58);

    public static string le() => ati.ezy[1205] ?? ati.ezz(1205, 32765, 22);

    public static string lF() => ati.ezy[1206] ?? ati.ezz(1206, 32787, 23);

    public static string lf() => ati.ezy[1207] ?? ati.ezz(1207, 32810, 19);

    public static string lG() => ati.ezy[1208] ?? ati.ezz(1208, 32829, 20);

    public static string lg() => ati.ezy[1209] ?? ati.ezz(1209, 32849, 22);

    public static string lH() => ati.ezy[1210] ?? ati.ezz(1210, 32871, 23);

    /// <summary>
    /// lh passes 185, one of the largest values in the file. So 32894 + 185 = 33079, which lI then
    /// picks up as its second argument.
    /// </summary>
    public static string lh() => ati.ezy[1211] ?? ati.ezz(1211, 32894, 185);

    /// <summary>
    /// lI's 129 ends its run at 33208, where li begins.
    /// </summary>
    public static string lI() => ati.ezy[1212] ?? ati.ezz(1212, 33079, 129);

    public static string li() => ati.ezy[1213] ?? ati.ezz(1213, 33208, 18);

    public static string lJ() => ati.ezy[1214] ?? ati.ezz(1214, 33226, 11);

    public static string lj() => ati.ezy[1215] ?? ati.ezz(1215, 33237, 20);

    public static string lK() => ati.ezy[1216] ?? ati.ezz(1216, 33257, 27);

    public static string lk() => ati.ezy[1217] ?? ati.ezz(1217, 33284, 19);

    public static string lL() => ati.ezy[1218] ?? ati.ezz(1218, 33303, 16);

    public static string ll() => ati.ezy[1219] ?? ati.ezz(1219, 33319, 19);

    public static string lM() => ati.ezy[1220] ?? ati.ezz(1220, 33338, 97);

    public static string lm() => ati.ezy[1221] ?? ati.ezz(1221, 33435, 75);

    public static string lN() => ati.ezy[1222] ?? ati.ezz(1222, 33510, 16);

    public static string ln() => ati.ezy[1223] ?? ati.ezz(1223, 33526, 9);

    /// <summary>
    /// lO has a third argument of 6, so its run ends at 33541, lo's second argument.
    /// </summary>
    public static string lO() => ati.ezy[1224] ?? ati.ezz(1224, 33535, 6);

    public static string lo() => ati.ezy[1225] ?? ati.ezz(1225, 33541, 40);

    public static string lP() => ati.ezy[1226] ?? ati.ezz(1226, 33581, 64);

    public static string lp() => ati.ezy[1227] ?? ati.ezz(1227, 33645, 12);

    public static string lQ() => ati.ezy[1228] ?? ati.ezz(1228, 33657, 36);

    public static string lq() => ati.ezy[1229] ?? ati.ezz(1229, 33693, 34);

    public static string lR() => ati.ezy[1230] ?? ati.ezz(1230, 33727, 73);

    public static string lr() => ati.ezy[1231] ?? ati.ezz(1231, 33800, 71);

    /// <summary>
    /// lS's third argument of 4 is among the smallest in the file: 33871 + 4 = 33875, matching ls.
    /// </summary>
    public static string lS() => ati.ezy[1232] ?? ati.ezz(1232, 33871, 4);

    public static string ls() => ati.ezy[1233] ?? ati.ezz(1233, 33875, 22);

    public static string lT() => ati.ezy[1234] ?? ati.ezz(1234, 33897, 11);

    public static string lt() => ati.ezy[1235] ?? ati.ezz(1235, 33908, 16);

    public static string lU() => ati.ezy[1236] ?? ati.ezz(1236, 33924, 51);

    public static string lu() => ati.ezy[1237] ?? ati.ezz(1237, 33975, 11);

    public static string lV() => ati.ezy[1238] ?? ati.ezz(1238, 33986, 10);

    public static string lv() => ati.ezy[1239] ?? ati.ezz(1239, 33996, 11);

    public static string lW() => ati.ezy[1240] ?? ati.ezz(1240, 34007, 18);

    /// <summary>
    /// lw's 6 gives 34025 + 6 = 34031 for lX. A short run is carried forward just like a long one.
    /// </summary>
    public static string lw() => ati.ezy[1241] ?? ati.ezz(1241, 34025, 6);

    public static string lX() => ati.ezy[1242] ?? ati.ezz(1242, 34031, 64);

    public static string lx() => ati.ezy[1243] ?? ati.ezz(1243, 34095, 12);

    /// <summary>
    /// lY passes 6 as well: 34107 + 6 = 34113, the start used by ly.
    /// </summary>
    public static string lY() => ati.ezy[1244] ?? ati.ezz(1244, 34107, 6);

    public static string ly() => ati.ezy[1245] ?? ati.ezz(1245, 34113, 84);

    public static string lZ() => ati.ezy[1246] ?? ati.ezz(1246, 34197, 9);

    public static string lz() => ati.ezy[1247] ?? ati.ezz(1247, 34206, 23);

    /// <summary>
    /// The M/m names begin at slot 1248. Their second argument, 34229, is lz's 34206 plus 23.
    /// </summary>
    public static string MA() => ati.ezy[1248] ?? ati.ezz(1248, 34229, 31);

    /// <summary>
    /// Ma's 120 advances the chain from 34260 to 34380, MB's second argument.
    /// </summary>
    public static string Ma() => ati.ezy[1249] ?? ati.ezz(1249, 34260, 120);

    public static string MB() => ati.ezy[1250] ?? ati.ezz(1250, 34380, 14);

    public static string Mb() => ati.ezy[1251] ?? ati.ezz(1251, 34394, 21);

    public static string MC() => ati.ezy[1252] ?? ati.ezz(1252, 34415, 26);

    public static string Mc() => ati.ezy[1253] ?? ati.ezz(1253, 34441, 82);

    public static string MD() => ati.ezy[1254] ?? ati.ezz(1254, 34523, 14);

    public static string Md() => ati.ezy[1255] ?? ati.ezz(1255, 34537, 15);

    public static string ME() => ati.ezy[1256] ?? ati.ezz(1256, 34552, 11);

    public static string Me() => ati.ezy[1257] ?? ati.ezz(1257, 34563, 12);

    public static string MF() => ati.ezy[1258] ?? ati.ezz(1258, 34575, 14);

    public static string Mf() => ati.ezy[1259] ?? ati.ezz(1259, 34589, 15);

    /// <summary>
    /// MG and Mg have third arguments of 57 and 58. The chain therefore runs 34604, then 34661,
    /// then 34719 across the three accessors from MG to MH.
    /// </summary>
    public static string MG() => ati.ezy[1260] ?? ati.ezz(1260, 34604, 57);

    public static string Mg() => ati.ezy[1261] ?? ati.ezz(1261, 34661, 58);

    public static string MH() => ati.ezy[1262] ?? ati.ezz(1262, 34719, 54);

    public static string Mh() => ati.ezy[1263] ?? ati.ezz(1263, 34773, 55);

    public static string MI() => ati.ezy[1264] ?? ati.ezz(1264, 34828, 57);

    public static string Mi() => ati.ezy[1265] ?? ati.ezz(1265, 34885, 58);

    public static string MJ() => ati.ezy[1266] ?? ati.ezz(1266, 34943, 21);

    public static string Mj() => ati.ezy[1267] ?? ati.ezz(1267, 34964, 22);

    public static string MK() => ati.ezy[1268] ?? ati.ezz(1268, 34986, 18);

    public static string Mk() => ati.ezy[1269] ?? ati.ezz(1269, 35004, 19);

    public static string ML() => ati.ezy[1270] ?? ati.ezz(1270, 35023, 21);

    public static string Ml() => ati.ezy[1271] ?? ati.ezz(1271, 35044, 22);

    /// <summary>
    /// MM's 83 gives 35066 + 83 = 35149, the second argument of Mm.
    /// </summary>
    public static string MM() => ati.ezy[1272] ?? ati.ezz(1272, 35066, 83);

    public static string Mm() => ati.ezy[1273] ?? ati.ezz(1273, 35149, 9);

    public static string MN() => ati.ezy[1274] ?? ati.ezz(1274, 35158, 14);

    public static string Mn() => ati.ezy[1275] ?? ati.ezz(1275, 35172, 58);

    public static string MO() => ati.ezy[1276] ?? ati.ezz(1276, 35230, 27);

    public static string Mo() => ati.ezy[1277] ?? ati.ezz(1277, 35257, 14);

    /// <summary>
    /// MP passes 136, so 35271 + 136 = 35407 for Mp.
    /// </summary>
    public static string MP() => ati.ezy[1278] ?? ati.ezz(1278, 35271, 136);

    public static string Mp() => ati.ezy[1279] ?? ati.ezz(1279, 35407, 28);

    public static string MQ() => ati.ezy[1280] ?? ati.ezz(1280, 35435, 19);

    /// <summary>
    /// Mq has 175, the largest third argument in the M/m names. Its run ends at 35454 + 175 =
    /// 35629, where MR starts.
    /// </summary>
    public static string Mq() => ati.ezy[1281] ?? ati.ezz(1281, 35454, 175);

    public static string MR() => ati.ezy[1282] ?? ati.ezz(1282, 35629, 26);

    public static string Mr() => ati.ezy[1283] ?? ati.ezz(1283, 35655, 18);

    public static string MS() => ati.ezy[1284] ?? ati.ezz(1284, 35673, 113);

    public static string Ms() => ati.ezy[1285] ?? ati.ezz(1285, 35786, 36);

    public static string MT() => ati.ezy[1286] ?? ati.ezz(1286, 35822, 19);

    /// <summary>
    /// Mt passes 151, taking the chain from 35841 to 35992, MU's second argument.
    /// </summary>
    public static string Mt() => ati.ezy[1287] ?? ati.ezz(1287, 35841, 151);

    public static string MU() => ati.ezy[1288] ?? ati.ezz(1288, 35992, 65);

    public static string Mu() => ati.ezy[1289] ?? ati.ezz(1289, 36057, 22);

    public static string MV() => ati.ezy[1290] ?? ati.ezz(1290, 36079, 21);

    public static string Mv() => ati.ezy[1291] ?? ati.ezz(1291, 36100, 7);

    public static string MW() => ati.ezy[1292] ?? ati.ezz(1292, 36107, 28);

    public static string Mw() => ati.ezy[1293] ?? ati.ezz(1293, 36135, 72);

    public static string MX() => ati.ezy[1294] ?? ati.ezz(1294, 36207, 17);

    public static string Mx() => ati.ezy[1295] ?? ati.ezz(1295, 36224, 32);

    public static string MY() => ati.ezy[1296] ?? ati.ezz(1296, 36256, 29);

    public static string My() => ati.ezy[1297] ?? ati.ezz(1297, 36285, 32);

    public static string MZ() => ati.ezy[1298] ?? ati.ezz(1298, 36317, 62);

    public static string Mz() => ati.ezy[1299] ?? ati.ezz(1299, 36379, 9);

    /// <summary>
    /// mA has a third argument of 4, so its run ends at 36388 + 4 = 36392. ma starts there.
    /// </summary>
    public static string mA() => ati.ezy[1300] ?? ati.ezz(1300, 36388, 4);

    public static string ma() => ati.ezy[1301] ?? ati.ezz(1301, 36392, 24);

    public static string mB() => ati.ezy[1302] ?? ati.ezz(1302, 36416, 24);

    public static string mb() => ati.ezy[1303] ?? ati.ezz(1303, 36440, 29);

    public static string mC() => ati.ezy[1304] ?? ati.ezz(1304, 36469, 35);

    public static string mc() => ati.ezy[1305] ?? ati.ezz(1305, 36504, 16);

    public static string mD() => ati.ezy[1306] ?? ati.ezz(1306, 36520, 11);

    public static string md() => ati.ezy[1307] ?? ati.ezz(1307, 36531, 18);

    public static string mE() => ati.ezy[1308] ?? ati.ezz(1308, 36549, 18);

    public static string me() => ati.ezy[1309] ?? ati.ezz(1309, 36567, 21);

    public static string mF() => ati.ezy[1310] ?? ati.ezz(1310, 36588, 21);

    public static string mf() => ati.ezy[1311] ?? ati.ezz(1311, 36609, 56);

    /// <summary>
    /// mG and mH both have third arguments of 5. Each one's run ends exactly where the following
    /// accessor begins: 36670 for mg and 36715 for mh.
    /// </summary>
    public static string mG() => ati.ezy[1312] ?? ati.ezz(1312, 36665, 5);

    public static string mg() => ati.ezy[1313] ?? ati.ezz(1313, 36670, 40);

    public static string mH() => ati.ezy[1314] ?? ati.ezz(1314, 36710, 5);

    public static string mh() => ati.ezy[1315] ?? ati.ezz(1315, 36715, 12);

    public static string mI() => ati.ezy[1316] ?? ati.ezz(1316, 36727, 13);

    public static string mi() => ati.ezy[1317] ?? ati.ezz(1317, 36740, 34);

    public static string mJ() => ati.ezy[1318] ?? ati.ezz(1318, 36774, 35);

    /// <summary>
    /// mj's 4 gives 36809 + 4 = 36813, the start of mK.
    /// </summary>
    public static string mj() => ati.ezy[1319] ?? ati.ezz(1319, 36809, 4);

    public static string mK() => ati.ezy[1320] ?? ati.ezz(1320, 36813, 14);

    public static string mk() => ati.ezy[1321] ?? ati.ezz(1321, 36827, 16);

    public static string mL() => ati.ezy[1322] ?? ati.ezz(1322, 36843, 18);

    public static string ml() => ati.ezy[1323] ?? ati.ezz(1323, 36861, 20);

    public static string mM() => ati.ezy[1324] ?? ati.ezz(1324, 36881, 8);

    public static string mm() => ati.ezy[1325] ?? ati.ezz(1325, 36889, 63);

    public static string mN() => ati.ezy[1326] ?? ati.ezz(1326, 36952, 12);

    public static string mn() => ati.ezy[1327] ?? ati.ezz(1327, 36964, 10);

    public static string mO() => ati.ezy[1328] ?? ati.ezz(1328, 36974, 58);

    public static string mo() => ati.ezy[1329] ?? ati.ezz(1329, 37032, 12);

    public static string mP() => ati.ezy[1330] ?? ati.ezz(1330, 37044, 12);

    public static string mp() => ati.ezy[1331] ?? ati.ezz(1331, 37056, 14);

    public static string mQ() => ati.ezy[1332] ?? ati.ezz(1332, 37070, 13);

    public static string mq() => ati.ezy[1333] ?? ati.ezz(1333, 37083, 17);

    public static string mR() => ati.ezy[1334] ?? ati.ezz(1334, 37100, 62);

    public static string mr() => ati.ezy[1335] ?? ati.ezz(1335, 37162, 11);

    public static string mS() => ati.ezy[1336] ?? ati.ezz(1336, 37173, 54);

    public static string ms() => ati.ezy[1337] ?? ati.ezz(1337, 37227, 63);

    public static string mT() => ati.ezy[1338] ?? ati.ezz(1338, 37290, 70);

    public static string mt() => ati.ezy[1339] ?? ati.ezz(1339, 37360, 68);

    public static string mU() => ati.ezy[1340] ?? ati.ezz(1340, 37428, 71);

    public static string mu() => ati.ezy[1341] ?? ati.ezz(1341, 37499, 74);

    public static string mV() => ati.ezy[1342] ?? ati.ezz(1342, 37573, 11);

    public static string mv() => ati.ezy[1343] ?? ati.ezz(1343, 37584, 62);

    public static string mW() => ati.ezy[1344] ?? ati.ezz(1344, 37646, 64);

    public static string mw() => ati.ezy[1345] ?? ati.ezz(1345, 37710, 12);

    public static string mX() => ati.ezy[1346] ?? ati.ezz(1346, 37722, 10);

    public static string mx() => ati.ezy[1347] ?? ati.ezz(1347, 37732, 14);

    /// <summary>
    /// mY passes 147, so 37746 + 147 = 37893, which my takes as its second argument.
    /// </summary>
    public static string mY() => ati.ezy[1348] ?? ati.ezz(1348, 37746, 147);

    public static string my() => ati.ezy[1349] ?? ati.ezz(1349, 37893, 70);

    public static string mZ() => ati.ezy[1350] ?? ati.ezz(1350, 37963, 29);

    public static string mz() => ati.ezy[1351] ?? ati.ezz(1351, 37992, 20);

    /// <summary>
    /// The N/n names start at slot 1352. NA's 38012 is mz's 37992 plus 20.
    /// </summary>
    public static string NA() => ati.ezy[1352] ?? ati.ezz(1352, 38012, 64);

    /// <summary>
    /// Na and NB both have third arguments of 5. So 38076 leads to 38081, and 38081 leads to Nb's
    /// 38086.
    /// </summary>
    public static string Na() => ati.ezy[1353] ?? ati.ezz(1353, 38076, 5);

    public static string NB() => ati.ezy[1354] ?? ati.ezz(1354, 38081, 5);

    public static string Nb() => ati.ezy[1355] ?? ati.ezz(1355, 38086, 15);

    public static string NC() => ati.ezy[1356] ?? ati.ezz(1356, 38101, 15);

    public static string Nc() => ati.ezy[1357] ?? ati.ezz(1357, 38116, 63);

    public static string ND() => ati.ezy[1358] ?? ati.ezz(1358, 38179, 11);

    public static string Nd() => ati.ezy[1359] ?? ati.ezz(1359, 38190, 31);

    public static string NE() => ati.ezy[1360] ?? ati.ezz(1360, 38221, 13);

    public static string Ne() => ati.ezy[1361] ?? ati.ezz(1361, 38234, 7);

    /// <summary>
    /// NF passes 136: 38241 + 136 = 38377, Nf's second argument.
    /// </summary>
    public static string NF() => ati.ezy[1362] ?? ati.ezz(1362, 38241, 136);

    public static string Nf() => ati.ezy[1363] ?? ati.ezz(1363, 38377, 67);

    public static string NG() => ati.ezy[1364] ?? ati.ezz(1364, 38444, 8);

    public static string Ng() => ati.ezy[1365] ?? ati.ezz(1365, 38452, 78);

    /// <summary>
    /// NH (153) and Nh (186) are two of the largest third arguments in the file. Together they take
    /// the chain from 38530 to 38683 and then to 38869 for NI.
    /// </summary>
    public static string NH() => ati.ezy[1366] ?? ati.ezz(1366, 38530, 153);

    public static string Nh() => ati.ezy[1367] ?? ati.ezz(1367, 38683, 186);

    public static string NI() => ati.ezy[1368] ?? ati.ezz(1368, 38869, 57);

    public static string Ni() => ati.ezy[1369] ?? ati.ezz(1369, 38926, 58);

    public static string NJ() => ati.ezy[1370] ?? ati.ezz(1370, 38984, 13);

    public static string Nj() => ati.ezy[1371] ?? ati.ezz(1371, 38997, 24);

    public static string NK() => ati.ezy[1372] ?? ati.ezz(1372, 39021, 62);

    public static string Nk() => ati.ezy[1373] ?? ati.ezz(1373, 39083, 9);

    public static string NL() => ati.ezy[1374] ?? ati.ezz(1374, 39092, 60);

    public static string Nl() => ati.ezy[1375] ?? ati.ezz(1375, 39152, 65);

    public static string NM() => ati.ezy[1376] ?? ati.ezz(1376, 39217, 10);

    public static string Nm() => ati.ezy[1377] ?? ati.ezz(1377, 39227, 60);

    public static string NN() => ati.ezy[1378] ?? ati.ezz(1378, 39287, 24);

    public static string Nn() => ati.ezy[1379] ?? ati.ezz(1379, 39311, 65);

    public static string NO() => ati.ezy[1380] ?? ati.ezz(1380, 39376, 7);

    public static string No() => ati.ezy[1381] ?? ati.ezz(1381, 39383, 67);

    public static string NP() => ati.ezy[1382] ?? ati.ezz(1382, 39450, 68);

    public static string Np() => ati.ezy[1383] ?? ati.ezz(1383, 39518, 9);

    public static string NQ() => ati.ezy[1384] ?? ati.ezz(1384, 39527, 12);

    public static string Nq() => ati.ezy[1385] ?? ati.ezz(1385, 39539, 33);

    /// <summary>
    /// NR's 147 gives 39572 + 147 = 39719, where Nr begins.
    /// </summary>
    public static string NR() => ati.ezy[1386] ?? ati.ezz(1386, 39572, 147);

    public static string Nr() => ati.ezy[1387] ?? ati.ezz(1387, 39719, 10);

    public static string NS() => ati.ezy[1388] ?? ati.ezz(1388, 39729, 36);

    public static string Ns() => ati.ezy[1389] ?? ati.ezz(1389, 39765, 8);

    public static string NT() => ati.ezy[1390] ?? ati.ezz(1390, 39773, 15);

    public static string Nt() => ati.ezy[1391] ?? ati.ezz(1391, 39788, 83);

    public static string NU() => ati.ezy[1392] ?? ati.ezz(1392, 39871, 14);

    public static string Nu() => ati.ezy[1393] ?? ati.ezz(1393, 39885, 15);

    public static string NV() => ati.ezy[1394] ?? ati.ezz(1394, 39900, 60);

    /// <summary>
    /// Nv reads slot 1395, the highest in this block. That read throws IndexOutOfRangeException
    /// before ezz is tried unless ezy has at least 1396 elements. Nv's run ends at 39960 + 37 =
    /// 39997, the end of the chain in this file.
    /// </summary>
    public static string Nv() => ati.ezy[1395] ?? ati.ezz(1395, 39960, 37);
  }
}
