/*
 * Supplies the fixed strings the branding config uses from a single byte array. The static
 * constructor unmasks the array in place once, by XOR with each byte's index and 0xAA. Each getter
 * returns its cached slot or, on first call, decodes a fixed UTF-8 span into that slot.
 */
using System.Text;

namespace Localization {
[global::System.Runtime.InteropServices.StructLayoutAttribute(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
internal class StringTable{internal static byte[]EncodedBytes;static StringTable(){DecodedStrings=new string[9];EncodedBytes=new byte[]{232,249,233,231,234,129,230,254,237,237,195,192,200,196,193,201,250,149,219,214,211,159,239,216,198,198,192,242,215,217,218,218,254,171,255,251,231,251,233,173,246,235,233,242,166,228,235,235,252,242,255,185,234,240,188,249,251,224,251,177,255,249,180,244,202,135,129,159,139,207,159,142,135,141,129,147,143,136,199,214,159,200,157,205,207,220,206,196,145,192,150,199,213,145,149,196,172,248,251,171,188,174,162,169,236,169,179,174,168};for(int position=0;position <EncodedBytes.Length;position++){EncodedBytes[position]=(byte)(EncodedBytes[position] ^position ^0xAA);}
}
/// <summary>
/// Copies the span into a new string and fills cache slot index, so index must match the getter's
/// slot and offset plus length must stay inside EncodedBytes.
/// </summary>
internal static string[]DecodedStrings;private static string Decode(int index,int offset,int length){string value=Encoding.UTF8.GetString(EncodedBytes,offset,length);DecodedStrings[index]=value;return value;}
/// <summary>
/// Spans lie end to end (0–10, 10–17, 17–21, up to 99–109), so changing one length shifts every
/// later offset.
/// </summary>
public static string GetEmbeddedResourceName(){return DecodedStrings[0]??Decode(0,0,10);}
public static string GetCancelEmailPrefix(){return DecodedStrings[1]??Decode(1,10,7);}
public static string GetCancelEmailSuffix(){return DecodedStrings[2]??Decode(2,17,4);}
public static string GetCompleteSetupTaskSuffix(){return DecodedStrings[3]??Decode(3,21,6);}
public static string GetSerializeNotSupportedMessage(){return DecodedStrings[4]??Decode(4,27,51);}
public static string GetSideMenuBackgroundColor(){return DecodedStrings[5]??Decode(5,78,7);}
public static string GetListHighlightColor(){return DecodedStrings[6]??Decode(6,85,7);}
public static string GetIntroAnimationColor(){return DecodedStrings[7]??Decode(7,92,7);}
public static string GetFileName(){return DecodedStrings[8]??Decode(8,99,10);}
}
}
