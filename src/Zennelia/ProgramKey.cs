/*
 * Gathers named integer keys as public const int fields of a static class, so callers write a name
 * instead of a bare number and the compiler puts in the value. Nothing links these constants to
 * the int key parameters elsewhere, such as programKey or prgKey in the licensing interfaces, so
 * any int compiles there, listed here or not. Neither names nor values follow a strict sort order.
 */
namespace Zennelia
{
    /// <summary>
    /// A static class cannot be instantiated or inherited; every member is a public const int, so
    /// reflection over its public static literal fields yields the full name-to-value table, and no
    /// enum type limits which ints callers may pass.
    /// </summary>
    public static class ProgramKey
    {
        /// <summary>
        /// Const values are copied into each calling assembly at compile time, so a changed number
        /// here reaches other assemblies only after they are rebuilt; as constants they can also
        /// serve as switch case labels and attribute arguments.
        /// </summary>
        public const int ATB = 20735;
        public const int ATBplus = 22965;
        public const int B10 = 20977;
        public const int B10plus = 23729;
        public const int B11 = 20991;
        public const int B2 = 20910;
        public const int B2plus = 22882;
        public const int B3 = 23281;
        public const int B5 = 20932;
        public const int B5plus = 23000;
        public const int B6 = 20950;
        public const int B6plus = 22890;
        public const int B6plus_RFA = 23697;
        public const int B7 = 20960;
        public const int B7plus = 23267;
        public const int B8 = 20970;
        public const int B9 = 20975;
        public const int B9plus = 23361;
        public const int BBR = 22555;
        public const int BBRplus = 23312;
        public const int BDUplus = 23019;
        public const int BEB = 21350;
        public const int BEBplus = 23068;
        public const int BSMplus = 23793;
        public const int BHA = 20740;
        public const int BTII = 20750;
        public const int BTIIplus = 22947;
        public const int BTMplus = 23358;
        public const int BWA = 20976;
        public const int BWAplus = 23274;
        public const int BX = 20911;
        public const int BXplus = 23236;
        public const int D10 = 21060;
        public const int D10plus = 23339;
        public const int D11 = 21065;
        public const int D12 = 21070;
        public const int D1A = 21005;
        public const int D1B = 21010;
        public const int D2A = 21015;
        public const int D2B = 21020;
        public const int D2C = 21025;
        public const int D3 = 21030;
        public const int D5 = 21035;
        public const int D6 = 21040;
        public const int D7 = 21045;
        public const int D7plus = 23204;
        public const int D8 = 21050;
        public const int D9 = 21055;
        public const int Dach = 21000;
        public const int Dachplus = 23353;
        public const int DGK = 22903;
        public const int DLT = 20110;
        public const int DLTplus = 22930;
        public const int DPDplus = 23727;
        public const int DSPplus = 23726;
        public const int EDB = 21360;
        public const int EDBplus = 23070;
        public const int ELI = 20160;
        /// <summary>
        /// ESK, ESK_RS and TRK are the only four-digit values here, so code that checks a key by
        /// range or digit count must allow for them.
        /// </summary>
        public const int ESK = 2000;
        public const int ESK_RS = 2600;
        public const int EWG = 20030;
        public const int FBC = 23694;
        /// <summary>
        /// ProgramKey.FCC (10176) is unrelated to ProgramClient.FCC (6): the latter is an enum
        /// member of another type, so casting it to int gives a different number from this key.
        /// </summary>
        public const int FCC = 10176;
        public const int FD = 20980;
        public const int FDB = 20988;
        public const int FDBplus = 22919;
        public const int FDD = 22458;
        public const int FDMplus = 23031;
        public const int FDplus = 22871;
        public const int FDR = 20992;
        public const int FDRplus = 22966;
        public const int FDS = 20981;
        public const int FDSplus = 22918;
        public const int FEM_App = 23685;
        public const int FL_CombarAnalytics = 23815;
        /// <summary>
        /// Holds 23835, the same value as SQNplus, so the two compare equal; one switch cannot
        /// label both, since duplicate case labels fail to compile, and mapping 23835 back to a
        /// name finds two fields.
        /// </summary>
        public const int FL_SQN = 23835;
        public const int FLVB = 10006;
        public const int FLZAMG = 22949;
        /// <summary>
        /// Entries are not in value order, and the names are not strictly alphabetical either, as
        /// these Zennelia names sit among the F entries, so search the whole class for a value
        /// before adding one.
        /// </summary>
        public const int ZenneliaCmd = 22900;
        public const int ZenneliaSoftware = 23320;
        public const int ZenneliaSoftwareAdmin = 23309;
        public const int ZenneliaStart = 22339;
        public const int FWHplus = 23081;
        public const int FWSplus = 23294;
        public const int FWT = 21199;
        public const int GBR = 22384;
        public const int GBRplus = 22920;
        public const int GEO = 21275;
        public const int HDP = 23882;
        public const int HHG = 23900;
        public const int HNVplus = 23102;
        public const int HO1 = 21105;
        public const int HO10 = 21160;
        public const int HO11 = 21165;
        public const int HO11plus = 22948;
        public const int HO12 = 21167;
        public const int HO12plus = 23804;
        public const int HO13 = 21175;
        public const int HO13plus = 22996;
        public const int HO14 = 22761;
        public const int HO14plus = 23075;
        public const int HO1plus = 22935;
        public const int HO2 = 21115;
        public const int HO2plus = 23085;
        public const int HO3 = 22787;
        public const int HO3plus = 23074;
        public const int HO4 = 21130;
        public const int HO5 = 21135;
        public const int HO6 = 21140;
        public const int HO6plus = 23789;
        public const int HO7 = 21145;
        public const int HO8 = 21150;
        public const int HO9 = 21155;
        public const int HSCplus = 23315;
        public const int HTBplus = 23743;
        public const int HTMplus = 23357;
        public const int HTVplus = 23838;
        public const int HTWplus = 21180;
        public const int LAST = 20180;
        public const int LASTplus = 23042;
        public const int LWS = 22811;
        public const int LWSplus = 23273;
        public const int MW = 21277;
        public const int MWK = 21286;
        public const int MWKplus = 23289;
        public const int MWM = 22781;
        public const int MWMplus = 23288;
        public const int MWP = 22395;
        public const int MWPplus = 23290;
        public const int MWX = 21284;
        public const int MWXplus = 23280;
        /// <summary>
        /// Ends in a capital Plus, unlike the lowercase plus in the other names; C# identifiers and
        /// default reflection lookups by name are case-sensitive, so the exact spelling matters.
        /// </summary>
        public const int PCPPlus = 24022;
        public const int Pfahlplus = 23337;
        public const int PL5 = 20800;
        public const int PLII = 20760;
        public const int PLIIplus = 22887;
        public const int PLT = 20499;
        public const int Q1 = 21210;
        public const int Q2 = 21220;
        public const int Q3 = 21230;
        public const int QSplus = 23864;
        public const int RSX = 20505;
        public const int S7 = 20720;
        public const int S7plus = 22893;
        public const int S8 = 20730;
        public const int S8plus = 22963;
        public const int S9 = 20736;
        public const int S9plus = 22905;
        public const int SBRplus = 23711;
        public const int SCN = 22382;
        public const int SEMA = 23707;
        public const int SERD = 22987;
        public const int SFBplus = 23661;
        public const int SGWplus = 23314;
        public const int SL3 = 21240;
        public const int SL4 = 21250;
        public const int SLST = 22988;
        public const int SPSplus = 23736;
        public const int SPU = 21310;
        /// <summary>
        /// Shares 23835 with FL_SQN; code that tells keys apart by value cannot separate the two,
        /// so a branch taken for one is also taken for the other.
        /// </summary>
        public const int SQNplus = 23835;
        public const int SREplus = 23738;
        public const int ST1 = 21380;
        public const int ST10 = 21388;
        public const int ST12 = 21392;
        public const int ST12plus = 22994;
        public const int ST13 = 21394;
        public const int ST14 = 21395;
        public const int ST15 = 22361;
        public const int ST2 = 20170;
        public const int ST3 = 22290;
        public const int ST4 = 21382;
        public const int ST5 = 21390;
        public const int ST6 = 21384;
        public const int ST7 = 21389;
        public const int ST8 = 21393;
        public const int ST9 = 21387;
        public const int STMplus = 23356;
        public const int STRplus = 23674;
        public const int STS = 22809;
        public const int STSplus = 22980;
        public const int STT = 22810;
        public const int STTplus = 23043;
        public const int STX = 21285;
        public const int STXplus = 22986;
        public const int STYplus = 23769;
        public const int SVSP = 22989;
        public const int SWAplus = 23853;
        public const int TA = 22343;
        public const int TB = 22937;
        public const int TB_AQS = 23800;
        public const int TB_AVO = 23786;
        public const int TB_B = 23330;
        public const int TB_BAD = 23265;
        public const int TB_BBT = 23672;
        public const int TB_BBV = 23034;
        public const int TB_BDS = 23021;
        public const int TB_BEW = 23271;
        public const int TB_BIA = 23254;
        public const int TB_BLD = 23087;
        public const int TB_BLU = 23086;
        public const int TB_BLW = 23022;
        public const int TB_BND = 23264;
        public const int TB_BQD = 23020;
        public const int TB_BQG = 23079;
        public const int TB_BRP = 23732;
        public const int TB_BSZ = 23023;
        public const int TB_BTF = 23024;
        public const int TB_BTO = 23262;
        public const int TB_BTU = 23342;
        public const int TB_BVL = 23660;
        public const int TB_BVT = 23046;
        public const int TB_BWT = 23032;
        public const int TB_BX = 23333;
        public const int TB_BXB = 23072;
        public const int TB_BXH = 23078;
        public const int TB_BXP = 23069;
        public const int TB_BXR = 23238;
        public const int TB_BXW = 23047;
        public const int TB_GNB = 23824;
        public const int TB_H = 23331;
        public const int TB_HHP = 23027;
        public const int TB_HHS = 23048;
        public const int TB_HKD = 23873;
        public const int TB_HKK = 23867;
        public const int TB_HKN = 23872;
        public const int TB_HPK = 23101;
        public const int TB_HSA = 23033;
        public const int TB_HSF = 23094;
        public const int TB_HSK = 23103;
        public const int TB_HSV = 23104;
        public const int TB_HUS = 23090;
        public const int TB_HWA = 23791;
        public const int TB_M = 23332;
        public const int TB_MAF = 23252;
        public const int TB_MAP = 23026;
        public const int TB_MNW = 23261;
        public const int TCC = 22397;
        public const int TEB = 20710;
        public const int TEB_1 = 20700;
        public const int TemplateCS = 23063;
        public const int TGL = 21330;
        public const int TRA = 21320;
        public const int TRK = 2400;
        public const int V1 = 20151;
        public const int V3 = 22560;
        public const int WL = 21270;
        public const int WS = 20181;
        public const int WSM2 = 22362;
        /// <summary>
        /// Order carries no meaning for const fields, so new keys can go anywhere; what must hold
        /// is a name not yet used here and a value checked against the existing entries.
        /// </summary>
        public const int WSMplus = 23119;
    }
}
