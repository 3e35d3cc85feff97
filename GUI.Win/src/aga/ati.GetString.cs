/*
 * Returns strings by number through a two-step lookup. GetStringN reads entry N of the shared
 * ati.ezy, and only when that entry is null does it return ati.ezz(N, a, b) instead. In every
 * method, the first argument to ati.ezz equals the index read from ati.ezy. Across consecutive
 * methods, each a equals the previous a plus the previous b. The (a, b) pairs therefore run back
 * to back from 95696 up to 106117 + 20 = 106137, with no gap or overlap.
 */
namespace aga
{
    internal partial class ati
    {
        /// <summary>
        /// Start of the chain: 95696 has no predecessor here, and 95696 + 50 = 95746 is where
        /// GetString3071 begins.
        /// </summary>
        public static string GetString3070()
        {
            return ati.ezy[3070] ?? ati.ezz(3070, 95696, 50);
        }

        /// <summary>
        /// 95746 is 95696 + 50.
        /// </summary>
        public static string GetString3071()
        {
            return ati.ezy[3071] ?? ati.ezz(3071, 95746, 13);
        }

        /// <summary>
        /// 95759 is 95746 + 13.
        /// </summary>
        public static string GetString3072()
        {
            return ati.ezy[3072] ?? ati.ezz(3072, 95759, 7);
        }

        /// <summary>
        /// 95766 is 95759 + 7.
        /// </summary>
        public static string GetString3073()
        {
            return ati.ezy[3073] ?? ati.ezz(3073, 95766, 25);
        }

        /// <summary>
        /// 95791 is 95766 + 25.
        /// </summary>
        public static string GetString3074()
        {
            return ati.ezy[3074] ?? ati.ezz(3074, 95791, 29);
        }

        /// <summary>
        /// 95820 is 95791 + 29.
        /// </summary>
        public static string GetString3075()
        {
            return ati.ezy[3075] ?? ati.ezz(3075, 95820, 13);
        }

        /// <summary>
        /// 95833 is 95820 + 13.
        /// </summary>
        public static string GetString3076()
        {
            return ati.ezy[3076] ?? ati.ezz(3076, 95833, 11);
        }

        /// <summary>
        /// 95844 is 95833 + 11.
        /// </summary>
        public static string GetString3077()
        {
            return ati.ezy[3077] ?? ati.ezz(3077, 95844, 23);
        }

        /// <summary>
        /// 95867 is 95844 + 23.
        /// </summary>
        public static string GetString3078()
        {
            return ati.ezy[3078] ?? ati.ezz(3078, 95867, 19);
        }

        /// <summary>
        /// 95886 is 95867 + 19.
        /// </summary>
        public static string GetString3079()
        {
            return ati.ezy[3079] ?? ati.ezz(3079, 95886, 19);
        }

        /// <summary>
        /// 95905 is 95886 + 19.
        /// </summary>
        public static string GetString3080()
        {
            return ati.ezy[3080] ?? ati.ezz(3080, 95905, 32);
        }

        /// <summary>
        /// 95937 is 95905 + 32.
        /// </summary>
        public static string GetString3081()
        {
            return ati.ezy[3081] ?? ati.ezz(3081, 95937, 107);
        }

        /// <summary>
        /// 96044 is 95937 + 107.
        /// </summary>
        public static string GetString3082()
        {
            return ati.ezy[3082] ?? ati.ezz(3082, 96044, 36);
        }

        /// <summary>
        /// 96080 is 96044 + 36.
        /// </summary>
        public static string GetString3083()
        {
            return ati.ezy[3083] ?? ati.ezz(3083, 96080, 24);
        }

        /// <summary>
        /// 96104 is 96080 + 24.
        /// </summary>
        public static string GetString3084()
        {
            return ati.ezy[3084] ?? ati.ezz(3084, 96104, 57);
        }

        /// <summary>
        /// 96161 is 96104 + 57.
        /// </summary>
        public static string GetString3085()
        {
            return ati.ezy[3085] ?? ati.ezz(3085, 96161, 128);
        }

        /// <summary>
        /// 96289 is 96161 + 128.
        /// </summary>
        public static string GetString3086()
        {
            return ati.ezy[3086] ?? ati.ezz(3086, 96289, 25);
        }

        /// <summary>
        /// 96314 is 96289 + 25.
        /// </summary>
        public static string GetString3087()
        {
            return ati.ezy[3087] ?? ati.ezz(3087, 96314, 7);
        }

        /// <summary>
        /// 96321 is 96314 + 7.
        /// </summary>
        public static string GetString3088()
        {
            return ati.ezy[3088] ?? ati.ezz(3088, 96321, 16);
        }

        /// <summary>
        /// 96337 is 96321 + 16.
        /// </summary>
        public static string GetString3089()
        {
            return ati.ezy[3089] ?? ati.ezz(3089, 96337, 19);
        }

        /// <summary>
        /// 96356 is 96337 + 19.
        /// </summary>
        public static string GetString3090()
        {
            return ati.ezy[3090] ?? ati.ezz(3090, 96356, 25);
        }

        /// <summary>
        /// 96381 is 96356 + 25.
        /// </summary>
        public static string GetString3091()
        {
            return ati.ezy[3091] ?? ati.ezz(3091, 96381, 25);
        }

        /// <summary>
        /// 96406 is 96381 + 25.
        /// </summary>
        public static string GetString3092()
        {
            return ati.ezy[3092] ?? ati.ezz(3092, 96406, 21);
        }

        /// <summary>
        /// 96427 is 96406 + 21.
        /// </summary>
        public static string GetString3093()
        {
            return ati.ezy[3093] ?? ati.ezz(3093, 96427, 13);
        }

        /// <summary>
        /// 96440 is 96427 + 13.
        /// </summary>
        public static string GetString3094()
        {
            return ati.ezy[3094] ?? ati.ezz(3094, 96440, 9);
        }

        /// <summary>
        /// 96449 is 96440 + 9.
        /// </summary>
        public static string GetString3095()
        {
            return ati.ezy[3095] ?? ati.ezz(3095, 96449, 16);
        }

        /// <summary>
        /// 96465 is 96449 + 16.
        /// </summary>
        public static string GetString3096()
        {
            return ati.ezy[3096] ?? ati.ezz(3096, 96465, 7);
        }

        /// <summary>
        /// 96472 is 96465 + 7.
        /// </summary>
        public static string GetString3097()
        {
            return ati.ezy[3097] ?? ati.ezz(3097, 96472, 14);
        }

        /// <summary>
        /// 96486 is 96472 + 14.
        /// </summary>
        public static string GetString3098()
        {
            return ati.ezy[3098] ?? ati.ezz(3098, 96486, 10);
        }

        /// <summary>
        /// 96496 is 96486 + 10.
        /// </summary>
        public static string GetString3099()
        {
            return ati.ezy[3099] ?? ati.ezz(3099, 96496, 14);
        }

        /// <summary>
        /// 96510 is 96496 + 14.
        /// </summary>
        public static string GetString3100()
        {
            return ati.ezy[3100] ?? ati.ezz(3100, 96510, 11);
        }

        /// <summary>
        /// 96521 is 96510 + 11.
        /// </summary>
        public static string GetString3101()
        {
            return ati.ezy[3101] ?? ati.ezz(3101, 96521, 11);
        }

        /// <summary>
        /// 96532 is 96521 + 11.
        /// </summary>
        public static string GetString3102()
        {
            return ati.ezy[3102] ?? ati.ezz(3102, 96532, 20);
        }

        /// <summary>
        /// 96552 is 96532 + 20.
        /// </summary>
        public static string GetString3103()
        {
            return ati.ezy[3103] ?? ati.ezz(3103, 96552, 26);
        }

        /// <summary>
        /// 96578 is 96552 + 26.
        /// </summary>
        public static string GetString3104()
        {
            return ati.ezy[3104] ?? ati.ezz(3104, 96578, 9);
        }

        /// <summary>
        /// 96587 is 96578 + 9.
        /// </summary>
        public static string GetString3105()
        {
            return ati.ezy[3105] ?? ati.ezz(3105, 96587, 17);
        }

        /// <summary>
        /// 96604 is 96587 + 17.
        /// </summary>
        public static string GetString3106()
        {
            return ati.ezy[3106] ?? ati.ezz(3106, 96604, 8);
        }

        /// <summary>
        /// 96612 is 96604 + 8.
        /// </summary>
        public static string GetString3107()
        {
            return ati.ezy[3107] ?? ati.ezz(3107, 96612, 90);
        }

        /// <summary>
        /// 96702 is 96612 + 90.
        /// </summary>
        public static string GetString3108()
        {
            return ati.ezy[3108] ?? ati.ezz(3108, 96702, 20);
        }

        /// <summary>
        /// 96722 is 96702 + 20.
        /// </summary>
        public static string GetString3109()
        {
            return ati.ezy[3109] ?? ati.ezz(3109, 96722, 58);
        }

        /// <summary>
        /// 96780 is 96722 + 58.
        /// </summary>
        public static string GetString3110()
        {
            return ati.ezy[3110] ?? ati.ezz(3110, 96780, 132);
        }

        /// <summary>
        /// 96912 is 96780 + 132.
        /// </summary>
        public static string GetString3111()
        {
            return ati.ezy[3111] ?? ati.ezz(3111, 96912, 27);
        }

        /// <summary>
        /// 96939 is 96912 + 27.
        /// </summary>
        public static string GetString3112()
        {
            return ati.ezy[3112] ?? ati.ezz(3112, 96939, 136);
        }

        /// <summary>
        /// 97075 is 96939 + 136.
        /// </summary>
        public static string GetString3113()
        {
            return ati.ezy[3113] ?? ati.ezz(3113, 97075, 10);
        }

        /// <summary>
        /// 97085 is 97075 + 10.
        /// </summary>
        public static string GetString3114()
        {
            return ati.ezy[3114] ?? ati.ezz(3114, 97085, 3);
        }

        /// <summary>
        /// 97088 is 97085 + 3.
        /// </summary>
        public static string GetString3115()
        {
            return ati.ezy[3115] ?? ati.ezz(3115, 97088, 24);
        }

        /// <summary>
        /// 97112 is 97088 + 24.
        /// </summary>
        public static string GetString3116()
        {
            return ati.ezy[3116] ?? ati.ezz(3116, 97112, 25);
        }

        /// <summary>
        /// 97137 is 97112 + 25.
        /// </summary>
        public static string GetString3117()
        {
            return ati.ezy[3117] ?? ati.ezz(3117, 97137, 97);
        }

        /// <summary>
        /// 97234 is 97137 + 97.
        /// </summary>
        public static string GetString3118()
        {
            return ati.ezy[3118] ?? ati.ezz(3118, 97234, 48);
        }

        /// <summary>
        /// 97282 is 97234 + 48.
        /// </summary>
        public static string GetString3119()
        {
            return ati.ezy[3119] ?? ati.ezz(3119, 97282, 29);
        }

        /// <summary>
        /// 97311 is 97282 + 29.
        /// </summary>
        public static string GetString3120()
        {
            return ati.ezy[3120] ?? ati.ezz(3120, 97311, 15);
        }

        /// <summary>
        /// 97326 is 97311 + 15.
        /// </summary>
        public static string GetString3121()
        {
            return ati.ezy[3121] ?? ati.ezz(3121, 97326, 20);
        }

        /// <summary>
        /// 97346 is 97326 + 20.
        /// </summary>
        public static string GetString3122()
        {
            return ati.ezy[3122] ?? ati.ezz(3122, 97346, 17);
        }

        /// <summary>
        /// 97363 is 97346 + 17.
        /// </summary>
        public static string GetString3123()
        {
            return ati.ezy[3123] ?? ati.ezz(3123, 97363, 57);
        }

        /// <summary>
        /// 97420 is 97363 + 57.
        /// </summary>
        public static string GetString3124()
        {
            return ati.ezy[3124] ?? ati.ezz(3124, 97420, 14);
        }

        /// <summary>
        /// 97434 is 97420 + 14.
        /// </summary>
        public static string GetString3125()
        {
            return ati.ezy[3125] ?? ati.ezz(3125, 97434, 11);
        }

        /// <summary>
        /// 97445 is 97434 + 11.
        /// </summary>
        public static string GetString3126()
        {
            return ati.ezy[3126] ?? ati.ezz(3126, 97445, 25);
        }

        /// <summary>
        /// 97470 is 97445 + 25.
        /// </summary>
        public static string GetString3127()
        {
            return ati.ezy[3127] ?? ati.ezz(3127, 97470, 19);
        }

        /// <summary>
        /// 97489 is 97470 + 19.
        /// </summary>
        public static string GetString3128()
        {
            return ati.ezy[3128] ?? ati.ezz(3128, 97489, 21);
        }

        /// <summary>
        /// 97510 is 97489 + 21.
        /// </summary>
        public static string GetString3129()
        {
            return ati.ezy[3129] ?? ati.ezz(3129, 97510, 61);
        }

        /// <summary>
        /// 97571 is 97510 + 61.
        /// </summary>
        public static string GetString3130()
        {
            return ati.ezy[3130] ?? ati.ezz(3130, 97571, 31);
        }

        /// <summary>
        /// 97602 is 97571 + 31.
        /// </summary>
        public static string GetString3131()
        {
            return ati.ezy[3131] ?? ati.ezz(3131, 97602, 29);
        }

        /// <summary>
        /// 97631 is 97602 + 29.
        /// </summary>
        public static string GetString3132()
        {
            return ati.ezy[3132] ?? ati.ezz(3132, 97631, 20);
        }

        /// <summary>
        /// 97651 is 97631 + 20.
        /// </summary>
        public static string GetString3133()
        {
            return ati.ezy[3133] ?? ati.ezz(3133, 97651, 34);
        }

        /// <summary>
        /// 97685 is 97651 + 34.
        /// </summary>
        public static string GetString3134()
        {
            return ati.ezy[3134] ?? ati.ezz(3134, 97685, 104);
        }

        /// <summary>
        /// 97789 is 97685 + 104.
        /// </summary>
        public static string GetString3135()
        {
            return ati.ezy[3135] ?? ati.ezz(3135, 97789, 105);
        }

        /// <summary>
        /// 97894 is 97789 + 105.
        /// </summary>
        public static string GetString3136()
        {
            return ati.ezy[3136] ?? ati.ezz(3136, 97894, 81);
        }

        /// <summary>
        /// 97975 is 97894 + 81.
        /// </summary>
        public static string GetString3137()
        {
            return ati.ezy[3137] ?? ati.ezz(3137, 97975, 27);
        }

        /// <summary>
        /// 98002 is 97975 + 27.
        /// </summary>
        public static string GetString3138()
        {
            return ati.ezy[3138] ?? ati.ezz(3138, 98002, 32);
        }

        /// <summary>
        /// 98034 is 98002 + 32.
        /// </summary>
        public static string GetString3139()
        {
            return ati.ezy[3139] ?? ati.ezz(3139, 98034, 19);
        }

        /// <summary>
        /// 98053 is 98034 + 19.
        /// </summary>
        public static string GetString3140()
        {
            return ati.ezy[3140] ?? ati.ezz(3140, 98053, 37);
        }

        /// <summary>
        /// 98090 is 98053 + 37.
        /// </summary>
        public static string GetString3141()
        {
            return ati.ezy[3141] ?? ati.ezz(3141, 98090, 24);
        }

        /// <summary>
        /// 98114 is 98090 + 24.
        /// </summary>
        public static string GetString3142()
        {
            return ati.ezy[3142] ?? ati.ezz(3142, 98114, 234);
        }

        /// <summary>
        /// 98348 is 98114 + 234.
        /// </summary>
        public static string GetString3143()
        {
            return ati.ezy[3143] ?? ati.ezz(3143, 98348, 20);
        }

        /// <summary>
        /// 98368 is 98348 + 20.
        /// </summary>
        public static string GetString3144()
        {
            return ati.ezy[3144] ?? ati.ezz(3144, 98368, 47);
        }

        /// <summary>
        /// 98415 is 98368 + 47.
        /// </summary>
        public static string GetString3145()
        {
            return ati.ezy[3145] ?? ati.ezz(3145, 98415, 40);
        }

        /// <summary>
        /// 98455 is 98415 + 40.
        /// </summary>
        public static string GetString3146()
        {
            return ati.ezy[3146] ?? ati.ezz(3146, 98455, 59);
        }

        /// <summary>
        /// 98514 is 98455 + 59.
        /// </summary>
        public static string GetString3147()
        {
            return ati.ezy[3147] ?? ati.ezz(3147, 98514, 53);
        }

        /// <summary>
        /// 98567 is 98514 + 53.
        /// </summary>
        public static string GetString3148()
        {
            return ati.ezy[3148] ?? ati.ezz(3148, 98567, 40);
        }

        /// <summary>
        /// 98607 is 98567 + 40.
        /// </summary>
        public static string GetString3149()
        {
            return ati.ezy[3149] ?? ati.ezz(3149, 98607, 14);
        }

        /// <summary>
        /// 98621 is 98607 + 14.
        /// </summary>
        public static string GetString3150()
        {
            return ati.ezy[3150] ?? ati.ezz(3150, 98621, 54);
        }

        /// <summary>
        /// 98675 is 98621 + 54.
        /// </summary>
        public static string GetString3151()
        {
            return ati.ezy[3151] ?? ati.ezz(3151, 98675, 46);
        }

        /// <summary>
        /// 98721 is 98675 + 46.
        /// </summary>
        public static string GetString3152()
        {
            return ati.ezy[3152] ?? ati.ezz(3152, 98721, 10);
        }

        /// <summary>
        /// 98731 is 98721 + 10.
        /// </summary>
        public static string GetString3153()
        {
            return ati.ezy[3153] ?? ati.ezz(3153, 98731, 16);
        }

        /// <summary>
        /// 98747 is 98731 + 16.
        /// </summary>
        public static string GetString3154()
        {
            return ati.ezy[3154] ?? ati.ezz(3154, 98747, 21);
        }

        /// <summary>
        /// 98768 is 98747 + 21.
        /// </summary>
        public static string GetString3155()
        {
            return ati.ezy[3155] ?? ati.ezz(3155, 98768, 11);
        }

        /// <summary>
        /// 98779 is 98768 + 11.
        /// </summary>
        public static string GetString3156()
        {
            return ati.ezy[3156] ?? ati.ezz(3156, 98779, 17);
        }

        /// <summary>
        /// 98796 is 98779 + 17.
        /// </summary>
        public static string GetString3157()
        {
            return ati.ezy[3157] ?? ati.ezz(3157, 98796, 41);
        }

        /// <summary>
        /// 98837 is 98796 + 41.
        /// </summary>
        public static string GetString3158()
        {
            return ati.ezy[3158] ?? ati.ezz(3158, 98837, 64);
        }

        /// <summary>
        /// 98901 is 98837 + 64.
        /// </summary>
        public static string GetString3159()
        {
            return ati.ezy[3159] ?? ati.ezz(3159, 98901, 71);
        }

        /// <summary>
        /// 98972 is 98901 + 71.
        /// </summary>
        public static string GetString3160()
        {
            return ati.ezy[3160] ?? ati.ezz(3160, 98972, 26);
        }

        /// <summary>
        /// 98998 is 98972 + 26.
        /// </summary>
        public static string GetString3161()
        {
            return ati.ezy[3161] ?? ati.ezz(3161, 98998, 25);
        }

        /// <summary>
        /// 99023 is 98998 + 25.
        /// </summary>
        public static string GetString3162()
        {
            return ati.ezy[3162] ?? ati.ezz(3162, 99023, 28);
        }

        /// <summary>
        /// 99051 is 99023 + 28.
        /// </summary>
        public static string GetString3163()
        {
            return ati.ezy[3163] ?? ati.ezz(3163, 99051, 23);
        }

        /// <summary>
        /// 99074 is 99051 + 23.
        /// </summary>
        public static string GetString3164()
        {
            return ati.ezy[3164] ?? ati.ezz(3164, 99074, 201);
        }

        /// <summary>
        /// 99275 is 99074 + 201.
        /// </summary>
        public static string GetString3165()
        {
            return ati.ezy[3165] ?? ati.ezz(3165, 99275, 20);
        }

        /// <summary>
        /// 99295 is 99275 + 20.
        /// </summary>
        public static string GetString3166()
        {
            return ati.ezy[3166] ?? ati.ezz(3166, 99295, 22);
        }

        /// <summary>
        /// 99317 is 99295 + 22.
        /// </summary>
        public static string GetString3167()
        {
            return ati.ezy[3167] ?? ati.ezz(3167, 99317, 13);
        }

        /// <summary>
        /// 99330 is 99317 + 13.
        /// </summary>
        public static string GetString3168()
        {
            return ati.ezy[3168] ?? ati.ezz(3168, 99330, 14);
        }

        /// <summary>
        /// 99344 is 99330 + 14.
        /// </summary>
        public static string GetString3169()
        {
            return ati.ezy[3169] ?? ati.ezz(3169, 99344, 15);
        }

        /// <summary>
        /// 99359 is 99344 + 15.
        /// </summary>
        public static string GetString3170()
        {
            return ati.ezy[3170] ?? ati.ezz(3170, 99359, 16);
        }

        /// <summary>
        /// 99375 is 99359 + 16.
        /// </summary>
        public static string GetString3171()
        {
            return ati.ezy[3171] ?? ati.ezz(3171, 99375, 28);
        }

        /// <summary>
        /// 99403 is 99375 + 28.
        /// </summary>
        public static string GetString3172()
        {
            return ati.ezy[3172] ?? ati.ezz(3172, 99403, 29);
        }

        /// <summary>
        /// 99432 is 99403 + 29.
        /// </summary>
        public static string GetString3173()
        {
            return ati.ezy[3173] ?? ati.ezz(3173, 99432, 8);
        }

        /// <summary>
        /// 99440 is 99432 + 8.
        /// </summary>
        public static string GetString3174()
        {
            return ati.ezy[3174] ?? ati.ezz(3174, 99440, 9);
        }

        /// <summary>
        /// 99449 is 99440 + 9.
        /// </summary>
        public static string GetString3175()
        {
            return ati.ezy[3175] ?? ati.ezz(3175, 99449, 30);
        }

        /// <summary>
        /// 99479 is 99449 + 30.
        /// </summary>
        public static string GetString3176()
        {
            return ati.ezy[3176] ?? ati.ezz(3176, 99479, 15);
        }

        /// <summary>
        /// 99494 is 99479 + 15.
        /// </summary>
        public static string GetString3177()
        {
            return ati.ezy[3177] ?? ati.ezz(3177, 99494, 15);
        }

        /// <summary>
        /// 99509 is 99494 + 15.
        /// </summary>
        public static string GetString3178()
        {
            return ati.ezy[3178] ?? ati.ezz(3178, 99509, 16);
        }

        /// <summary>
        /// 99525 is 99509 + 16.
        /// </summary>
        public static string GetString3179()
        {
            return ati.ezy[3179] ?? ati.ezz(3179, 99525, 28);
        }

        /// <summary>
        /// 99553 is 99525 + 28.
        /// </summary>
        public static string GetString3180()
        {
            return ati.ezy[3180] ?? ati.ezz(3180, 99553, 24);
        }

        /// <summary>
        /// 99577 is 99553 + 24.
        /// </summary>
        public static string GetString3181()
        {
            return ati.ezy[3181] ?? ati.ezz(3181, 99577, 40);
        }

        /// <summary>
        /// 99617 is 99577 + 40.
        /// </summary>
        public static string GetString3182()
        {
            return ati.ezy[3182] ?? ati.ezz(3182, 99617, 81);
        }

        /// <summary>
        /// 99698 is 99617 + 81.
        /// </summary>
        public static string GetString3183()
        {
            return ati.ezy[3183] ?? ati.ezz(3183, 99698, 69);
        }

        /// <summary>
        /// 99767 is 99698 + 69.
        /// </summary>
        public static string GetString3184()
        {
            return ati.ezy[3184] ?? ati.ezz(3184, 99767, 10);
        }

        /// <summary>
        /// 99777 is 99767 + 10.
        /// </summary>
        public static string GetString3185()
        {
            return ati.ezy[3185] ?? ati.ezz(3185, 99777, 33);
        }

        /// <summary>
        /// 99810 is 99777 + 33.
        /// </summary>
        public static string GetString3186()
        {
            return ati.ezy[3186] ?? ati.ezz(3186, 99810, 11);
        }

        /// <summary>
        /// 99821 is 99810 + 11.
        /// </summary>
        public static string GetString3187()
        {
            return ati.ezy[3187] ?? ati.ezz(3187, 99821, 13);
        }

        /// <summary>
        /// 99834 is 99821 + 13.
        /// </summary>
        public static string GetString3188()
        {
            return ati.ezy[3188] ?? ati.ezz(3188, 99834, 18);
        }

        /// <summary>
        /// 99852 is 99834 + 18.
        /// </summary>
        public static string GetString3189()
        {
            return ati.ezy[3189] ?? ati.ezz(3189, 99852, 23);
        }

        /// <summary>
        /// 99875 is 99852 + 23.
        /// </summary>
        public static string GetString3190()
        {
            return ati.ezy[3190] ?? ati.ezz(3190, 99875, 22);
        }

        /// <summary>
        /// 99897 is 99875 + 22.
        /// </summary>
        public static string GetString3191()
        {
            return ati.ezy[3191] ?? ati.ezz(3191, 99897, 23);
        }

        /// <summary>
        /// 99920 is 99897 + 23.
        /// </summary>
        public static string GetString3192()
        {
            return ati.ezy[3192] ?? ati.ezz(3192, 99920, 22);
        }

        /// <summary>
        /// 99942 is 99920 + 22.
        /// </summary>
        public static string GetString3193()
        {
            return ati.ezy[3193] ?? ati.ezz(3193, 99942, 31);
        }

        /// <summary>
        /// 99973 is 99942 + 31.
        /// </summary>
        public static string GetString3194()
        {
            return ati.ezy[3194] ?? ati.ezz(3194, 99973, 7);
        }

        /// <summary>
        /// 99980 is 99973 + 7.
        /// </summary>
        public static string GetString3195()
        {
            return ati.ezy[3195] ?? ati.ezz(3195, 99980, 8);
        }

        /// <summary>
        /// 99988 is 99980 + 8.
        /// </summary>
        public static string GetString3196()
        {
            return ati.ezy[3196] ?? ati.ezz(3196, 99988, 24);
        }

        /// <summary>
        /// 100012 is 99988 + 24.
        /// </summary>
        public static string GetString3197()
        {
            return ati.ezy[3197] ?? ati.ezz(3197, 100012, 46);
        }

        /// <summary>
        /// 100058 is 100012 + 46.
        /// </summary>
        public static string GetString3198()
        {
            return ati.ezy[3198] ?? ati.ezz(3198, 100058, 47);
        }

        /// <summary>
        /// 100105 is 100058 + 47.
        /// </summary>
        public static string GetString3199()
        {
            return ati.ezy[3199] ?? ati.ezz(3199, 100105, 205);
        }

        /// <summary>
        /// 100310 is 100105 + 205.
        /// </summary>
        public static string GetString3200()
        {
            return ati.ezy[3200] ?? ati.ezz(3200, 100310, 53);
        }

        /// <summary>
        /// 100363 is 100310 + 53.
        /// </summary>
        public static string GetString3201()
        {
            return ati.ezy[3201] ?? ati.ezz(3201, 100363, 19);
        }

        /// <summary>
        /// 100382 is 100363 + 19.
        /// </summary>
        public static string GetString3202()
        {
            return ati.ezy[3202] ?? ati.ezz(3202, 100382, 17);
        }

        /// <summary>
        /// 100399 is 100382 + 17.
        /// </summary>
        public static string GetString3203()
        {
            return ati.ezy[3203] ?? ati.ezz(3203, 100399, 18);
        }

        /// <summary>
        /// 100417 is 100399 + 18.
        /// </summary>
        public static string GetString3204()
        {
            return ati.ezy[3204] ?? ati.ezz(3204, 100417, 58);
        }

        /// <summary>
        /// 100475 is 100417 + 58.
        /// </summary>
        public static string GetString3205()
        {
            return ati.ezy[3205] ?? ati.ezz(3205, 100475, 102);
        }

        /// <summary>
        /// 100577 is 100475 + 102.
        /// </summary>
        public static string GetString3206()
        {
            return ati.ezy[3206] ?? ati.ezz(3206, 100577, 33);
        }

        /// <summary>
        /// 100610 is 100577 + 33.
        /// </summary>
        public static string GetString3207()
        {
            return ati.ezy[3207] ?? ati.ezz(3207, 100610, 31);
        }

        /// <summary>
        /// 100641 is 100610 + 31.
        /// </summary>
        public static string GetString3208()
        {
            return ati.ezy[3208] ?? ati.ezz(3208, 100641, 106);
        }

        /// <summary>
        /// 100747 is 100641 + 106.
        /// </summary>
        public static string GetString3209()
        {
            return ati.ezy[3209] ?? ati.ezz(3209, 100747, 21);
        }

        /// <summary>
        /// 100768 is 100747 + 21.
        /// </summary>
        public static string GetString3210()
        {
            return ati.ezy[3210] ?? ati.ezz(3210, 100768, 22);
        }

        /// <summary>
        /// 100790 is 100768 + 22.
        /// </summary>
        public static string GetString3211()
        {
            return ati.ezy[3211] ?? ati.ezz(3211, 100790, 22);
        }

        /// <summary>
        /// 100812 is 100790 + 22.
        /// </summary>
        public static string GetString3212()
        {
            return ati.ezy[3212] ?? ati.ezz(3212, 100812, 33);
        }

        /// <summary>
        /// 100845 is 100812 + 33.
        /// </summary>
        public static string GetString3213()
        {
            return ati.ezy[3213] ?? ati.ezz(3213, 100845, 43);
        }

        /// <summary>
        /// 100888 is 100845 + 43.
        /// </summary>
        public static string GetString3214()
        {
            return ati.ezy[3214] ?? ati.ezz(3214, 100888, 127);
        }

        /// <summary>
        /// 101015 is 100888 + 127.
        /// </summary>
        public static string GetString3215()
        {
            return ati.ezy[3215] ?? ati.ezz(3215, 101015, 52);
        }

        /// <summary>
        /// 101067 is 101015 + 52.
        /// </summary>
        public static string GetString3216()
        {
            return ati.ezy[3216] ?? ati.ezz(3216, 101067, 36);
        }

        /// <summary>
        /// 101103 is 101067 + 36.
        /// </summary>
        public static string GetString3217()
        {
            return ati.ezy[3217] ?? ati.ezz(3217, 101103, 14);
        }

        /// <summary>
        /// 101117 is 101103 + 14.
        /// </summary>
        public static string GetString3218()
        {
            return ati.ezy[3218] ?? ati.ezz(3218, 101117, 10);
        }

        /// <summary>
        /// 101127 is 101117 + 10.
        /// </summary>
        public static string GetString3219()
        {
            return ati.ezy[3219] ?? ati.ezz(3219, 101127, 27);
        }

        /// <summary>
        /// 101154 is 101127 + 27.
        /// </summary>
        public static string GetString3220()
        {
            return ati.ezy[3220] ?? ati.ezz(3220, 101154, 37);
        }

        /// <summary>
        /// 101191 is 101154 + 37.
        /// </summary>
        public static string GetString3221()
        {
            return ati.ezy[3221] ?? ati.ezz(3221, 101191, 10);
        }

        /// <summary>
        /// 101201 is 101191 + 10.
        /// </summary>
        public static string GetString3222()
        {
            return ati.ezy[3222] ?? ati.ezz(3222, 101201, 47);
        }

        /// <summary>
        /// 101248 is 101201 + 47.
        /// </summary>
        public static string GetString3223()
        {
            return ati.ezy[3223] ?? ati.ezz(3223, 101248, 20);
        }

        /// <summary>
        /// 101268 is 101248 + 20.
        /// </summary>
        public static string GetString3224()
        {
            return ati.ezy[3224] ?? ati.ezz(3224, 101268, 17);
        }

        /// <summary>
        /// 101285 is 101268 + 17.
        /// </summary>
        public static string GetString3225()
        {
            return ati.ezy[3225] ?? ati.ezz(3225, 101285, 17);
        }

        /// <summary>
        /// 101302 is 101285 + 17.
        /// </summary>
        public static string GetString3226()
        {
            return ati.ezy[3226] ?? ati.ezz(3226, 101302, 30);
        }

        /// <summary>
        /// 101332 is 101302 + 30.
        /// </summary>
        public static string GetString3227()
        {
            return ati.ezy[3227] ?? ati.ezz(3227, 101332, 21);
        }

        /// <summary>
        /// 101353 is 101332 + 21.
        /// </summary>
        public static string GetString3228()
        {
            return ati.ezy[3228] ?? ati.ezz(3228, 101353, 22);
        }

        /// <summary>
        /// 101375 is 101353 + 22.
        /// </summary>
        public static string GetString3229()
        {
            return ati.ezy[3229] ?? ati.ezz(3229, 101375, 87);
        }

        /// <summary>
        /// 101462 is 101375 + 87.
        /// </summary>
        public static string GetString3230()
        {
            return ati.ezy[3230] ?? ati.ezz(3230, 101462, 8);
        }

        /// <summary>
        /// 101470 is 101462 + 8.
        /// </summary>
        public static string GetString3231()
        {
            return ati.ezy[3231] ?? ati.ezz(3231, 101470, 20);
        }

        /// <summary>
        /// 101490 is 101470 + 20.
        /// </summary>
        public static string GetString3232()
        {
            return ati.ezy[3232] ?? ati.ezz(3232, 101490, 21);
        }

        /// <summary>
        /// 101511 is 101490 + 21.
        /// </summary>
        public static string GetString3233()
        {
            return ati.ezy[3233] ?? ati.ezz(3233, 101511, 13);
        }

        /// <summary>
        /// 101524 is 101511 + 13.
        /// </summary>
        public static string GetString3234()
        {
            return ati.ezy[3234] ?? ati.ezz(3234, 101524, 30);
        }

        /// <summary>
        /// 101554 is 101524 + 30.
        /// </summary>
        public static string GetString3235()
        {
            return ati.ezy[3235] ?? ati.ezz(3235, 101554, 20);
        }

        /// <summary>
        /// 101574 is 101554 + 20.
        /// </summary>
        public static string GetString3236()
        {
            return ati.ezy[3236] ?? ati.ezz(3236, 101574, 16);
        }

        /// <summary>
        /// 101590 is 101574 + 16.
        /// </summary>
        public static string GetString3237()
        {
            return ati.ezy[3237] ?? ati.ezz(3237, 101590, 29);
        }

        /// <summary>
        /// 101619 is 101590 + 29.
        /// </summary>
        public static string GetString3238()
        {
            return ati.ezy[3238] ?? ati.ezz(3238, 101619, 40);
        }

        /// <summary>
        /// 101659 is 101619 + 40.
        /// </summary>
        public static string GetString3239()
        {
            return ati.ezy[3239] ?? ati.ezz(3239, 101659, 48);
        }

        /// <summary>
        /// 101707 is 101659 + 48.
        /// </summary>
        public static string GetString3240()
        {
            return ati.ezy[3240] ?? ati.ezz(3240, 101707, 192);
        }

        /// <summary>
        /// 101899 is 101707 + 192.
        /// </summary>
        public static string GetString3241()
        {
            return ati.ezy[3241] ?? ati.ezz(3241, 101899, 38);
        }

        /// <summary>
        /// 101937 is 101899 + 38.
        /// </summary>
        public static string GetString3242()
        {
            return ati.ezy[3242] ?? ati.ezz(3242, 101937, 173);
        }

        /// <summary>
        /// 102110 is 101937 + 173.
        /// </summary>
        public static string GetString3243()
        {
            return ati.ezy[3243] ?? ati.ezz(3243, 102110, 174);
        }

        /// <summary>
        /// 102284 is 102110 + 174.
        /// </summary>
        public static string GetString3244()
        {
            return ati.ezy[3244] ?? ati.ezz(3244, 102284, 60);
        }

        /// <summary>
        /// 102344 is 102284 + 60.
        /// </summary>
        public static string GetString3245()
        {
            return ati.ezy[3245] ?? ati.ezz(3245, 102344, 143);
        }

        /// <summary>
        /// 102487 is 102344 + 143.
        /// </summary>
        public static string GetString3246()
        {
            return ati.ezy[3246] ?? ati.ezz(3246, 102487, 19);
        }

        /// <summary>
        /// 102506 is 102487 + 19.
        /// </summary>
        public static string GetString3247()
        {
            return ati.ezy[3247] ?? ati.ezz(3247, 102506, 33);
        }

        /// <summary>
        /// 102539 is 102506 + 33.
        /// </summary>
        public static string GetString3248()
        {
            return ati.ezy[3248] ?? ati.ezz(3248, 102539, 35);
        }

        /// <summary>
        /// 102574 is 102539 + 35.
        /// </summary>
        public static string GetString3249()
        {
            return ati.ezy[3249] ?? ati.ezz(3249, 102574, 45);
        }

        /// <summary>
        /// 102619 is 102574 + 45.
        /// </summary>
        public static string GetString3250()
        {
            return ati.ezy[3250] ?? ati.ezz(3250, 102619, 47);
        }

        /// <summary>
        /// 102666 is 102619 + 47.
        /// </summary>
        public static string GetString3251()
        {
            return ati.ezy[3251] ?? ati.ezz(3251, 102666, 81);
        }

        /// <summary>
        /// 102747 is 102666 + 81.
        /// </summary>
        public static string GetString3252()
        {
            return ati.ezy[3252] ?? ati.ezz(3252, 102747, 19);
        }

        /// <summary>
        /// 102766 is 102747 + 19.
        /// </summary>
        public static string GetString3253()
        {
            return ati.ezy[3253] ?? ati.ezz(3253, 102766, 18);
        }

        /// <summary>
        /// 102784 is 102766 + 18.
        /// </summary>
        public static string GetString3254()
        {
            return ati.ezy[3254] ?? ati.ezz(3254, 102784, 26);
        }

        /// <summary>
        /// 102810 is 102784 + 26.
        /// </summary>
        public static string GetString3255()
        {
            return ati.ezy[3255] ?? ati.ezz(3255, 102810, 13);
        }

        /// <summary>
        /// 102823 is 102810 + 13.
        /// </summary>
        public static string GetString3256()
        {
            return ati.ezy[3256] ?? ati.ezz(3256, 102823, 36);
        }

        /// <summary>
        /// 102859 is 102823 + 36.
        /// </summary>
        public static string GetString3257()
        {
            return ati.ezy[3257] ?? ati.ezz(3257, 102859, 51);
        }

        /// <summary>
        /// 102910 is 102859 + 51.
        /// </summary>
        public static string GetString3258()
        {
            return ati.ezy[3258] ?? ati.ezz(3258, 102910, 225);
        }

        /// <summary>
        /// 103135 is 102910 + 225.
        /// </summary>
        public static string GetString3259()
        {
            return ati.ezy[3259] ?? ati.ezz(3259, 103135, 35);
        }

        /// <summary>
        /// 103170 is 103135 + 35.
        /// </summary>
        public static string GetString3260()
        {
            return ati.ezy[3260] ?? ati.ezz(3260, 103170, 149);
        }

        /// <summary>
        /// 103319 is 103170 + 149.
        /// </summary>
        public static string GetString3261()
        {
            return ati.ezy[3261] ?? ati.ezz(3261, 103319, 22);
        }

        /// <summary>
        /// 103341 is 103319 + 22.
        /// </summary>
        public static string GetString3262()
        {
            return ati.ezy[3262] ?? ati.ezz(3262, 103341, 16);
        }

        /// <summary>
        /// 103357 is 103341 + 16.
        /// </summary>
        public static string GetString3263()
        {
            return ati.ezy[3263] ?? ati.ezz(3263, 103357, 29);
        }

        /// <summary>
        /// 103386 is 103357 + 29.
        /// </summary>
        public static string GetString3264()
        {
            return ati.ezy[3264] ?? ati.ezz(3264, 103386, 31);
        }

        /// <summary>
        /// 103417 is 103386 + 31.
        /// </summary>
        public static string GetString3265()
        {
            return ati.ezy[3265] ?? ati.ezz(3265, 103417, 30);
        }

        /// <summary>
        /// 103447 is 103417 + 30.
        /// </summary>
        public static string GetString3266()
        {
            return ati.ezy[3266] ?? ati.ezz(3266, 103447, 31);
        }

        /// <summary>
        /// 103478 is 103447 + 31.
        /// </summary>
        public static string GetString3267()
        {
            return ati.ezy[3267] ?? ati.ezz(3267, 103478, 16);
        }

        /// <summary>
        /// 103494 is 103478 + 16.
        /// </summary>
        public static string GetString3268()
        {
            return ati.ezy[3268] ?? ati.ezz(3268, 103494, 30);
        }

        /// <summary>
        /// 103524 is 103494 + 30.
        /// </summary>
        public static string GetString3269()
        {
            return ati.ezy[3269] ?? ati.ezz(3269, 103524, 40);
        }

        /// <summary>
        /// 103564 is 103524 + 40.
        /// </summary>
        public static string GetString3270()
        {
            return ati.ezy[3270] ?? ati.ezz(3270, 103564, 12);
        }

        /// <summary>
        /// 103576 is 103564 + 12.
        /// </summary>
        public static string GetString3271()
        {
            return ati.ezy[3271] ?? ati.ezz(3271, 103576, 7);
        }

        /// <summary>
        /// 103583 is 103576 + 7.
        /// </summary>
        public static string GetString3272()
        {
            return ati.ezy[3272] ?? ati.ezz(3272, 103583, 24);
        }

        /// <summary>
        /// 103607 is 103583 + 24.
        /// </summary>
        public static string GetString3273()
        {
            return ati.ezy[3273] ?? ati.ezz(3273, 103607, 25);
        }

        /// <summary>
        /// 103632 is 103607 + 25.
        /// </summary>
        public static string GetString3274()
        {
            return ati.ezy[3274] ?? ati.ezz(3274, 103632, 53);
        }

        /// <summary>
        /// 103685 is 103632 + 53.
        /// </summary>
        public static string GetString3275()
        {
            return ati.ezy[3275] ?? ati.ezz(3275, 103685, 19);
        }

        /// <summary>
        /// 103704 is 103685 + 19.
        /// </summary>
        public static string GetString3276()
        {
            return ati.ezy[3276] ?? ati.ezz(3276, 103704, 21);
        }

        /// <summary>
        /// 103725 is 103704 + 21.
        /// </summary>
        public static string GetString3277()
        {
            return ati.ezy[3277] ?? ati.ezz(3277, 103725, 19);
        }

        /// <summary>
        /// 103744 is 103725 + 19.
        /// </summary>
        public static string GetString3278()
        {
            return ati.ezy[3278] ?? ati.ezz(3278, 103744, 33);
        }

        /// <summary>
        /// 103777 is 103744 + 33.
        /// </summary>
        public static string GetString3279()
        {
            return ati.ezy[3279] ?? ati.ezz(3279, 103777, 33);
        }

        /// <summary>
        /// 103810 is 103777 + 33.
        /// </summary>
        public static string GetString3280()
        {
            return ati.ezy[3280] ?? ati.ezz(3280, 103810, 39);
        }

        /// <summary>
        /// 103849 is 103810 + 39.
        /// </summary>
        public static string GetString3281()
        {
            return ati.ezy[3281] ?? ati.ezz(3281, 103849, 12);
        }

        /// <summary>
        /// 103861 is 103849 + 12.
        /// </summary>
        public static string GetString3282()
        {
            return ati.ezy[3282] ?? ati.ezz(3282, 103861, 38);
        }

        /// <summary>
        /// 103899 is 103861 + 38.
        /// </summary>
        public static string GetString3283()
        {
            return ati.ezy[3283] ?? ati.ezz(3283, 103899, 44);
        }

        /// <summary>
        /// 103943 is 103899 + 44.
        /// </summary>
        public static string GetString3284()
        {
            return ati.ezy[3284] ?? ati.ezz(3284, 103943, 2);
        }

        /// <summary>
        /// 103945 is 103943 + 2.
        /// </summary>
        public static string GetString3285()
        {
            return ati.ezy[3285] ?? ati.ezz(3285, 103945, 14);
        }

        /// <summary>
        /// 103959 is 103945 + 14.
        /// </summary>
        public static string GetString3286()
        {
            return ati.ezy[3286] ?? ati.ezz(3286, 103959, 60);
        }

        /// <summary>
        /// 104019 is 103959 + 60.
        /// </summary>
        public static string GetString3287()
        {
            return ati.ezy[3287] ?? ati.ezz(3287, 104019, 44);
        }

        /// <summary>
        /// 104063 is 104019 + 44.
        /// </summary>
        public static string GetString3288()
        {
            return ati.ezy[3288] ?? ati.ezz(3288, 104063, 42);
        }

        /// <summary>
        /// 104105 is 104063 + 42.
        /// </summary>
        public static string GetString3289()
        {
            return ati.ezy[3289] ?? ati.ezz(3289, 104105, 49);
        }

        /// <summary>
        /// 104154 is 104105 + 49.
        /// </summary>
        public static string GetString3290()
        {
            return ati.ezy[3290] ?? ati.ezz(3290, 104154, 47);
        }

        /// <summary>
        /// 104201 is 104154 + 47.
        /// </summary>
        public static string GetString3291()
        {
            return ati.ezy[3291] ?? ati.ezz(3291, 104201, 20);
        }

        /// <summary>
        /// 104221 is 104201 + 20.
        /// </summary>
        public static string GetString3292()
        {
            return ati.ezy[3292] ?? ati.ezz(3292, 104221, 45);
        }

        /// <summary>
        /// 104266 is 104221 + 45.
        /// </summary>
        public static string GetString3293()
        {
            return ati.ezy[3293] ?? ati.ezz(3293, 104266, 48);
        }

        /// <summary>
        /// 104314 is 104266 + 48.
        /// </summary>
        public static string GetString3294()
        {
            return ati.ezy[3294] ?? ati.ezz(3294, 104314, 13);
        }

        /// <summary>
        /// 104327 is 104314 + 13.
        /// </summary>
        public static string GetString3295()
        {
            return ati.ezy[3295] ?? ati.ezz(3295, 104327, 11);
        }

        /// <summary>
        /// 104338 is 104327 + 11.
        /// </summary>
        public static string GetString3296()
        {
            return ati.ezy[3296] ?? ati.ezz(3296, 104338, 30);
        }

        /// <summary>
        /// 104368 is 104338 + 30.
        /// </summary>
        public static string GetString3297()
        {
            return ati.ezy[3297] ?? ati.ezz(3297, 104368, 39);
        }

        /// <summary>
        /// 104407 is 104368 + 39.
        /// </summary>
        public static string GetString3298()
        {
            return ati.ezy[3298] ?? ati.ezz(3298, 104407, 32);
        }

        /// <summary>
        /// 104439 is 104407 + 32.
        /// </summary>
        public static string GetString3299()
        {
            return ati.ezy[3299] ?? ati.ezz(3299, 104439, 36);
        }

        /// <summary>
        /// 104475 is 104439 + 36.
        /// </summary>
        public static string GetString3300()
        {
            return ati.ezy[3300] ?? ati.ezz(3300, 104475, 39);
        }

        /// <summary>
        /// 104514 is 104475 + 39.
        /// </summary>
        public static string GetString3301()
        {
            return ati.ezy[3301] ?? ati.ezz(3301, 104514, 41);
        }

        /// <summary>
        /// 104555 is 104514 + 41.
        /// </summary>
        public static string GetString3302()
        {
            return ati.ezy[3302] ?? ati.ezz(3302, 104555, 29);
        }

        /// <summary>
        /// 104584 is 104555 + 29.
        /// </summary>
        public static string GetString3303()
        {
            return ati.ezy[3303] ?? ati.ezz(3303, 104584, 33);
        }

        /// <summary>
        /// 104617 is 104584 + 33.
        /// </summary>
        public static string GetString3304()
        {
            return ati.ezy[3304] ?? ati.ezz(3304, 104617, 24);
        }

        /// <summary>
        /// 104641 is 104617 + 24.
        /// </summary>
        public static string GetString3305()
        {
            return ati.ezy[3305] ?? ati.ezz(3305, 104641, 27);
        }

        /// <summary>
        /// 104668 is 104641 + 27.
        /// </summary>
        public static string GetString3306()
        {
            return ati.ezy[3306] ?? ati.ezz(3306, 104668, 31);
        }

        /// <summary>
        /// 104699 is 104668 + 31.
        /// </summary>
        public static string GetString3307()
        {
            return ati.ezy[3307] ?? ati.ezz(3307, 104699, 27);
        }

        /// <summary>
        /// 104726 is 104699 + 27.
        /// </summary>
        public static string GetString3308()
        {
            return ati.ezy[3308] ?? ati.ezz(3308, 104726, 22);
        }

        /// <summary>
        /// 104748 is 104726 + 22.
        /// </summary>
        public static string GetString3309()
        {
            return ati.ezy[3309] ?? ati.ezz(3309, 104748, 27);
        }

        /// <summary>
        /// 104775 is 104748 + 27.
        /// </summary>
        public static string GetString3310()
        {
            return ati.ezy[3310] ?? ati.ezz(3310, 104775, 20);
        }

        /// <summary>
        /// 104795 is 104775 + 20.
        /// </summary>
        public static string GetString3311()
        {
            return ati.ezy[3311] ?? ati.ezz(3311, 104795, 75);
        }

        /// <summary>
        /// 104870 is 104795 + 75.
        /// </summary>
        public static string GetString3312()
        {
            return ati.ezy[3312] ?? ati.ezz(3312, 104870, 81);
        }

        /// <summary>
        /// 104951 is 104870 + 81.
        /// </summary>
        public static string GetString3313()
        {
            return ati.ezy[3313] ?? ati.ezz(3313, 104951, 76);
        }

        /// <summary>
        /// 105027 is 104951 + 76.
        /// </summary>
        public static string GetString3314()
        {
            return ati.ezy[3314] ?? ati.ezz(3314, 105027, 85);
        }

        /// <summary>
        /// 105112 is 105027 + 85.
        /// </summary>
        public static string GetString3315()
        {
            return ati.ezy[3315] ?? ati.ezz(3315, 105112, 33);
        }

        /// <summary>
        /// 105145 is 105112 + 33.
        /// </summary>
        public static string GetString3316()
        {
            return ati.ezy[3316] ?? ati.ezz(3316, 105145, 67);
        }

        /// <summary>
        /// 105212 is 105145 + 67.
        /// </summary>
        public static string GetString3317()
        {
            return ati.ezy[3317] ?? ati.ezz(3317, 105212, 16);
        }

        /// <summary>
        /// 105228 is 105212 + 16.
        /// </summary>
        public static string GetString3318()
        {
            return ati.ezy[3318] ?? ati.ezz(3318, 105228, 14);
        }

        /// <summary>
        /// 105242 is 105228 + 14.
        /// </summary>
        public static string GetString3319()
        {
            return ati.ezy[3319] ?? ati.ezz(3319, 105242, 14);
        }

        /// <summary>
        /// 105256 is 105242 + 14.
        /// </summary>
        public static string GetString3320()
        {
            return ati.ezy[3320] ?? ati.ezz(3320, 105256, 12);
        }

        /// <summary>
        /// 105268 is 105256 + 12.
        /// </summary>
        public static string GetString3321()
        {
            return ati.ezy[3321] ?? ati.ezz(3321, 105268, 59);
        }

        /// <summary>
        /// 105327 is 105268 + 59.
        /// </summary>
        public static string GetString3322()
        {
            return ati.ezy[3322] ?? ati.ezz(3322, 105327, 26);
        }

        /// <summary>
        /// 105353 is 105327 + 26.
        /// </summary>
        public static string GetString3323()
        {
            return ati.ezy[3323] ?? ati.ezz(3323, 105353, 12);
        }

        /// <summary>
        /// 105365 is 105353 + 12.
        /// </summary>
        public static string GetString3324()
        {
            return ati.ezy[3324] ?? ati.ezz(3324, 105365, 1);
        }

        /// <summary>
        /// 105366 is 105365 + 1.
        /// </summary>
        public static string GetString3325()
        {
            return ati.ezy[3325] ?? ati.ezz(3325, 105366, 30);
        }

        /// <summary>
        /// 105396 is 105366 + 30.
        /// </summary>
        public static string GetString3326()
        {
            return ati.ezy[3326] ?? ati.ezz(3326, 105396, 36);
        }

        /// <summary>
        /// 105432 is 105396 + 36.
        /// </summary>
        public static string GetString3327()
        {
            return ati.ezy[3327] ?? ati.ezz(3327, 105432, 37);
        }

        /// <summary>
        /// 105469 is 105432 + 37.
        /// </summary>
        public static string GetString3328()
        {
            return ati.ezy[3328] ?? ati.ezz(3328, 105469, 55);
        }

        /// <summary>
        /// 105524 is 105469 + 55.
        /// </summary>
        public static string GetString3329()
        {
            return ati.ezy[3329] ?? ati.ezz(3329, 105524, 54);
        }

        /// <summary>
        /// 105578 is 105524 + 54.
        /// </summary>
        public static string GetString3330()
        {
            return ati.ezy[3330] ?? ati.ezz(3330, 105578, 56);
        }

        /// <summary>
        /// 105634 is 105578 + 56.
        /// </summary>
        public static string GetString3331()
        {
            return ati.ezy[3331] ?? ati.ezz(3331, 105634, 60);
        }

        /// <summary>
        /// 105694 is 105634 + 60.
        /// </summary>
        public static string GetString3332()
        {
            return ati.ezy[3332] ?? ati.ezz(3332, 105694, 2);
        }

        /// <summary>
        /// 105696 is 105694 + 2.
        /// </summary>
        public static string GetString3333()
        {
            return ati.ezy[3333] ?? ati.ezz(3333, 105696, 115);
        }

        /// <summary>
        /// 105811 is 105696 + 115.
        /// </summary>
        public static string GetString3334()
        {
            return ati.ezy[3334] ?? ati.ezz(3334, 105811, 122);
        }

        /// <summary>
        /// 105933 is 105811 + 122.
        /// </summary>
        public static string GetString3335()
        {
            return ati.ezy[3335] ?? ati.ezz(3335, 105933, 32);
        }

        /// <summary>
        /// 105965 is 105933 + 32.
        /// </summary>
        public static string GetString3336()
        {
            return ati.ezy[3336] ?? ati.ezz(3336, 105965, 47);
        }

        /// <summary>
        /// 106012 is 105965 + 47.
        /// </summary>
        public static string GetString3337()
        {
            return ati.ezy[3337] ?? ati.ezz(3337, 106012, 48);
        }

        /// <summary>
        /// 106060 is 106012 + 48.
        /// </summary>
        public static string GetString3338()
        {
            return ati.ezy[3338] ?? ati.ezz(3338, 106060, 3);
        }

        /// <summary>
        /// 106063 is 106060 + 3.
        /// </summary>
        public static string GetString3339()
        {
            return ati.ezy[3339] ?? ati.ezz(3339, 106063, 23);
        }

        /// <summary>
        /// 106086 is 106063 + 23.
        /// </summary>
        public static string GetString3340()
        {
            return ati.ezy[3340] ?? ati.ezz(3340, 106086, 24);
        }

        /// <summary>
        /// 106110 is 106086 + 24.
        /// </summary>
        public static string GetString3341()
        {
            return ati.ezy[3341] ?? ati.ezz(3341, 106110, 7);
        }

        /// <summary>
        /// 106117 is 106110 + 7; this last pair closes the chain at 106117 + 20 = 106137.
        /// </summary>
        public static string GetString3342()
        {
            return ati.ezy[3342] ?? ati.ezz(3342, 106117, 20);
        }
    }
}
