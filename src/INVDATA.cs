/*
 * Holds invoice figures as public mutable fields: five parallel groups, each with four integer
 * counts, two double amounts and a bool flag, plus three strings. Nothing here computes or
 * validates, so callers read and write the fields directly and keep them consistent.
 */
namespace InvoiceData
{
   public class INVDATA
    {
        /// <summary>
        /// The group prefix is zy, jdc, pt, dz or js, and each group repeats the same suffixes in
        /// the same order, so a change to one group's shape should be mirrored in the other four.
        /// </summary>
        public int zyZsfapfs;
        public int zyZsfeipfs;
        public int zyFsfapfs;
        public int zyFsfeipfs;
        public double zySjxsje;
        public double zySjxsse;
        /// <summary>
        /// The flag is not derived from the counts and stays false until a caller sets it, even
        /// when counts are nonzero.
        /// </summary>
        public bool bExistzyfp;

        public int jdcZsfapfs;
        public int jdcZsfeipfs;
        public int jdcFsfapfs;
        public int jdcFsfeipfs;
        public double jdcSjxsje;
        public double jdcSjxsse;
        public bool bExistjdcfp;

        public int ptZsfapfs;
        public int ptZsfeipfs;
        public int ptFsfapfs;
        public int ptFsfeipfs;
        public double ptSjxsje;
        public double ptSjxsse;
        public bool bExistPtfp;

        public int dzZsfapfs;
        public int dzZsfeipfs;
        public int dzFsfapfs;
        public int dzFsfeipfs;
        public double dzSjxsje;
        public double dzSjxsse;
        public bool bExistDzfp;

        public int jsZsfapfs;
        public int jsZsfeipfs;
        public int jsFsfapfs;
        public int jsFsfeipfs;
        public double jsSjxsje;
        public double jsSjxsse;
        public bool bExistJsfp;

        public string strQymc;
        public string strQydzdh;
        public string strQyyhzh;

        /// <summary>
        /// The zeros and false match C# field defaults, so those assignments only restate them.
        /// </summary>
        public  INVDATA()
        {
            zyZsfapfs = 0;     //增票份数
            zyZsfeipfs = 0;
            zyFsfapfs = 0;       //废止份数
            zyFsfeipfs = 0;
            zySjxsje = 0;      //实际销售金额
            zySjxsse = 0;      //实际销售税额
            bExistzyfp = false;

            jdcZsfapfs = 0;     //增票份数
            jdcZsfeipfs = 0;
            jdcFsfapfs = 0;       //废止份数
            jdcFsfeipfs = 0;
            jdcSjxsje = 0;      //实际销售金额
            jdcSjxsse = 0;      //实际销售税额
            bExistjdcfp = false;

            ptZsfapfs = 0;     //增票份数
            ptZsfeipfs = 0;
            ptFsfapfs = 0;       //废止份数
            ptFsfeipfs = 0;
            ptSjxsje = 0;      //实际销售金额
            ptSjxsse = 0;      //实际销售税额
            bExistPtfp = false;

            dzZsfapfs = 0;     //增票份数
            dzZsfeipfs = 0;
            dzFsfapfs = 0;       //废止份数
            dzFsfeipfs = 0;
            dzSjxsje = 0;      //实际销售金额
            dzSjxsse = 0;      //实际销售税额
            bExistDzfp = false;

            jsZsfapfs = 0;     //增票份数
            jsZsfeipfs = 0;
            jsFsfapfs = 0;       //废止份数
            jsFsfeipfs = 0;
            jsSjxsje = 0;      //实际销售金额
            jsSjxsse = 0;      //实际销售税额
            bExistJsfp = false;

            // Without these lines the strings would be null, so a new instance never returns null
            // here until a caller assigns it.
            strQymc = "";
            strQydzdh = "";
            strQyyhzh = "";
        }
    }
}
