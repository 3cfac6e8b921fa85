/*
 * Defines three naming elements that together build output folder and file names: a fixed string
 * that may carry child elements, a date/time stamp, and a zero-padded counter. Each element
 * renders its part through ToString. The fixed-string element joins its own text with the rendered
 * text of its children, in the order they were added. All three persist to an IniDocument section
 * under the keys TypeId and IsFolder plus their own settings. The fixed-string element writes each
 * child to a section named after its own plus ".Item" and an index, and on load rebuilds the
 * children through FileNamingScheme.Create; Clone copies the child list deeply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Threading;

namespace DocumentCapture
{
    /// <summary>
    /// UIで追加可能な各命名規則で使用される命名要素。
    /// この要素同士を組み合わせるため、汎用性はない。
    /// </summary>
    public class FixedStringCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        //フォルダかどうか
        private bool isDirectory = false;
        //文字列
        private string stringValue = "img";
        //要素(子要素)
        private readonly List<INamingSchemeItem> items = new List<INamingSchemeItem>();

        /// <summary>
        /// Save writes this value as TypeId, and a parent's Load passes the stored value to
        /// FileNamingScheme.Create to pick the type to rebuild.
        /// </summary>
        private readonly Guid typeId = new Guid("A26BBB1B-88DD-431E-8C74-9E09E2734390");

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FixedStringCharacterNamingItem()
        {
        }

        /// <summary>
        /// 保持している文字列の要素数を取得します。
        /// </summary>
        public int Count { get { return items.Count; } }

        /// <summary>
        /// 保持している文字列を取得します。
        /// </summary>
        public string NameString
        {
            // Returns only this element's own text; the children's text is added only by ToString.
            get { return this.stringValue; }
        }

        /// <summary>
        /// 文字列の保持はなく、フォルダ名として使用するかどうか決定します。
        /// falseの場合ファイル名として使用します。
        /// </summary>
        /// <param name="isDirectory">フォルダ名かどうか</param>
        public FixedStringCharacterNamingItem(bool isDirectory)
        {
            // The text keeps its field default "img".
            this.isDirectory = isDirectory;
        }

        /// <summary>
        /// 固定文字列を生成するコンストラクタ。
        /// 出力名を決定するためのアイテムのコレクションに追加します。
        /// </summary>
        /// <param name="fixedString">文字列</param>
        /// <param name="isDirectory">フォルダ名かどうか</param>
        public FixedStringCharacterNamingItem(string fixedString, bool isDirectory)
        {
            this.stringValue = fixedString;
            this.isDirectory = isDirectory;
        }

        /// <summary>
        /// 出力名情報を文字列に変換します。
        /// </summary>
        /// <returns>文字列</returns>
        public override string ToString()
        {
            //出来上がるパスをつくる
            StringBuilder sb = new StringBuilder();
            // Own text comes first, then each child in insertion order: text "scan" with a
            // three-digit counter child at 7 gives "scan007".
            sb.Append(this.stringValue);
            for (int i = 0; i < this.items.Count; i++)
            {
                sb.Append(this.items[i].ToString());
            }
            return sb.ToString();
        }

        /// <summary>
        /// 出力名コレクションに要素を追加する。
        /// </summary>
        public void Add(INamingSchemeItem item)
        {
            this.items.Add(item);
        }

        /// <summary>
        /// 出力名コレクションから指定したインデックスの要素を取得する。
        /// </summary>
        public INamingSchemeItem GetItem(int i)
        {
            // The index is checked here, so a bad index raises IndexOutOfRangeException rather
            // than the ArgumentOutOfRangeException that List<T> would raise.
            if (i < 0 || i >= this.items.Count)
            {
                throw new IndexOutOfRangeException();
            }
            return this.items[i];
        }

        #region INamingSchemeItem メンバ

        /// <summary>
        /// アイテムがディレクトリかどうかを返します。
        /// </summary>
        public bool IsDirectory
        {
            get { return this.isDirectory; }
        }

        /// <summary>
        /// アイテムの分類を表する固有のTypeIdを返します。
        /// </summary>
        public Guid TypeId
        {
            get { return this.typeId; }
        }

        /// <summary>
        /// Writes this element's keys into sectionName, then each child into its own section,
        /// sectionName.Item0, .Item1 and so on; Load reads the same names, so the two must stay in
        /// step.
        /// </summary>
        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", this.IsDirectory ? 1 : 0);
            document.SetValueAsString(sectionName, "String", this.stringValue);
            document.SetValueAsInt(sectionName, "ItemCount", this.items.Count);

            for (int i = 0; i < items.Count; ++i)
            {
                // For a section named Root, the second child goes to Root.Item1; the invariant
                // culture keeps these section names independent of the current culture.
                string itemSectionName = sectionName + ".Item" + i.ToString(CultureInfo.InvariantCulture);
                items[i].Save(document, itemSectionName);
            }
        }

        public void Load(IniDocument document, string sectionName)
        {
            // This section's own TypeId is not read here; the parent's Load has already used it to
            // pick this type.
            this.isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;
            // The fallback for a missing String key depends on the flag just read: a folder
            // element falls back to an empty string, a file element to "img", which matches the
            // field default.
            if (IsDirectory)
            {
                this.stringValue = document.GetValueAsString(sectionName, "String", string.Empty);
            }
            else
            {
                this.stringValue = document.GetValueAsString(sectionName, "String", "img");
            }

            int count = document.GetValueAsInt(sectionName, "ItemCount", 0);

            // Existing children are dropped first, so loading into a used instance does not append
            // to the old list.
            this.items.Clear();
            for (int i = 0; i < count; ++i)
            {
                string itemSectionName = sectionName + ".Item" + i.ToString(CultureInfo.InvariantCulture);
                // A missing TypeId reads as Guid.Empty and that child is skipped, as is one for
                // which Create returns null; skipped children leave no gap, so the rebuilt list
                // can be shorter than ItemCount.
                Guid typeId = new Guid(document.GetValueAsString(itemSectionName, "TypeId", Guid.Empty.ToString()));
                if (typeId != Guid.Empty)
                {
                    INamingSchemeItem item = FileNamingScheme.Create(typeId);
                    if (item != null)
                    {
                        item.Load(document, itemSectionName);
                        Add(item);
                    }
                }
            }
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// クローンを作成します。
        /// </summary>
        /// <returns>クローン</returns>
        public object Clone()
        {
            // The constructor copies the text and folder flag, and each child is cloned in turn,
            // so the copy shares no child objects with the original.
            FixedStringCharacterNamingItem item = new FixedStringCharacterNamingItem(this.stringValue, this.isDirectory);
            //コレクションの階層くだる
            for (int i = 0; i < this.items.Count; i++)
            {
                item.Add((INamingSchemeItem)this.items[i].Clone());
            }
            return item;
        }
        #endregion
    }

    /// <summary>
    /// UIで追加可能な各命名規則で使用される命名要素。
    /// この要素同士を組み合わせるため、汎用性はない。
    /// </summary>
    public class DateTimeCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        //生成される日付時刻
        private DateTime dateTime;
        //フォルダかどうか
        private bool isDirectory = false;
        //日付の表示方法
        private DateFormat dateFormat;
        //時刻の表現方法
        private TimeFormat timeFormat;

        /// <summary>
        /// 日付の表示方法を通知します。
        /// </summary>
        public DateFormat DateFormat { get { return dateFormat; } }

        /// <summary>
        /// 時刻の表示方法を通知します。
        /// </summary>
        public TimeFormat TimeFormat { get { return timeFormat; } }

        /// <summary>
        /// 現在の時刻を採用するかどうか
        /// </summary>
        internal bool UseCurrentTime { get; set; }

        /// <summary>
        /// Save writes this value as TypeId; a parent's Load uses it to choose this type.
        /// </summary>
        private readonly Guid typeId = new Guid("9BE18BDD-6A20-4D8F-AB58-54C3E136ED21");

        /// <summary>
        /// DateTimeオブジェクトを指定して初期化します。
        /// 日付のフォーマットや時刻のフォーマットはデフォルト値で定義されます。
        /// </summary>
        /// <param name="dateTime">日付</param>
        public DateTimeCharacterNamingItem(DateTime dateTime)
        {
            this.dateTime = dateTime;
            // Only the date format is set here; timeFormat keeps the default value of its enum
            // type.
            this.dateFormat = GetDefaultDateFormat();
            UseCurrentTime = false;
        }

        /// <summary>
        /// DateTimeと日付のフォーマットを指定して初期化します。
        /// 時刻のフォーマットはNoneで定義されます。
        /// </summary>
        /// <param name="dateTime">日付</param>
        /// <param name="format">日付のフォーマット</param>
        public DateTimeCharacterNamingItem(DateTime dateTime, DateFormat format)
        {
            this.dateTime = dateTime;
            this.dateFormat = format;
            this.timeFormat = TimeFormat.None;
            UseCurrentTime = false;
        }

        /// <summary>
        /// DateTimeと日付と時刻のフォーマットを指定して初期化します。
        /// </summary>
        public DateTimeCharacterNamingItem(DateTime dateTime, DateFormat format, TimeFormat timeFormat)
        {
            this.dateTime = dateTime;
            this.dateFormat = format;
            this.timeFormat = timeFormat;
            UseCurrentTime = false;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DateTimeCharacterNamingItem()
        {
            // The stamp is fixed at construction; it changes only through UseCurrentTime in
            // ToString or through UpdateTime.
            this.dateTime = DateTime.Now;
            this.dateFormat = GetDefaultDateFormat();
            UseCurrentTime = false;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="isDirectory">フォルダ名かどうか</param>
        public DateTimeCharacterNamingItem(DateTime dateTime, bool isDirectory)
        {
            this.dateTime = dateTime;
            this.dateFormat = GetDefaultDateFormat();
            this.isDirectory = isDirectory;
            UseCurrentTime = false;
        }

        /// <summary>
        /// 現在のUIカルチャから日付のデフォルト書式を取得します。
        /// </summary>
        public static DateFormat GetDefaultDateFormat()
        {
            // Reads the UI culture of the calling thread, so the result can differ between
            // threads.
            CultureInfo info = Thread.CurrentThread.CurrentUICulture;

            // Japanese, Korean and any Chinese culture get year-month-day; only LCID 1033 gets
            // month-day-year, so other English cultures fall through to day-month-year.
            if ((info.ThreeLetterISOLanguageName == "jpn") || //日本語
                (info.ThreeLetterISOLanguageName == "kor") || //朝鮮語
                (info.TwoLetterISOLanguageName == "zh"))      //中国語
            {
                return DateFormat.YYYYMMDD;
            }
            else if (info.LCID == 1033) //英語
            {
                return DateFormat.MMDDYYYY;
            }
            else //その他
            {
                return DateFormat.DDMMYYYY;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DateTimeCharacterNamingItem(DateTime dateTime, bool isDirectory, DateFormat dateFormat, TimeFormat timeFormat)
        {
            this.dateTime = dateTime;
            this.isDirectory = isDirectory;
            this.dateFormat = dateFormat;
            this.timeFormat = timeFormat;
            UseCurrentTime = false;
        }

        /// <summary>
        /// 出力名情報を文字列に変換します。
        /// </summary>
        /// <returns>文字列</returns>
        public override string ToString()
        {
            // With UseCurrentTime set, dateTime is refreshed first, so the date and time parts
            // both come from the current time.
            if (UseCurrentTime)
            {
                this.dateTime = DateTime.Now;
            }
            string date = GetDateString();
            // With TimeFormat.None only the date is returned; otherwise a hyphen and the time
            // follow, so YYYY_MM_DD with HH_MM_SS gives the shape yyyy-MM-dd-HH-mm-ss.
            if (this.TimeFormat == TimeFormat.None) return date;
            else return date + "-" + GetTimeString();
        }

        private string GetTimeString()
        {
            // HHmmss also covers any value not listed, so an unknown TimeFormat prints six digits
            // with no separators; HH is the 24-hour clock.
            switch (this.TimeFormat)
            {
                case TimeFormat.HH_MM_SS:
                    return dateTime.ToString("HH-mm-ss");
                case TimeFormat.HHdotMMdotSS:
                    return dateTime.ToString("HH.mm.ss");
                case TimeFormat.HHMMSS:
                default:
                    return dateTime.ToString("HHmmss");
            }
        }

        private string GetDateString()
        {
            switch (dateFormat)
            {
                case DateFormat.YYYYMMDD:
                    return dateTime.ToString("yyyyMMdd");
                case DateFormat.YYYY_MM_DD:
                    return dateTime.ToString("yyyy-MM-dd");
                case DateFormat.DDMMYYYY:
                    return dateTime.ToString("ddMMyyyy");
                case DateFormat.DD_MM_YYYY:
                    return dateTime.ToString("dd-MM-yyyy");
                case DateFormat.MMDDYYYY:
                    return dateTime.ToString("MMddyyyy");
                case DateFormat.MM_DD_YYYY:
                    return dateTime.ToString("MM-dd-yyyy");
            }
            // Formats not matched above fall back to yyyyMMdd.
            return dateTime.ToString("yyyyMMdd");
        }


        #region INamingSchemeItem メンバ

        /// <summary>
        /// アイテムがディレクトリかどうかを返します。
        /// </summary>
        public bool IsDirectory
        {
            get { return this.isDirectory; }
        }

        /// <summary>
        /// アイテムの分類を表する固有のTypeIdを返します。
        /// </summary>
        public Guid TypeId
        {
            get { return this.typeId; }
        }

        /// <summary>
        /// The stamp and UseCurrentTime are not written; only the folder flag and the two formats
        /// persist, stored as their integer enum values.
        /// </summary>
        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", this.IsDirectory ? 1 : 0);
            document.SetValueAsInt(sectionName, "DateFormat", (int)dateFormat);
            document.SetValueAsInt(sectionName, "TimeFormat", (int)this.TimeFormat);
        }

        public void Load(IniDocument document, string sectionName)
        {
            this.isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;

            // A value that is not a defined member of the enum leaves the current format in place.
            // A missing key reads as 0, which takes effect only if 0 is a defined member.
            int i = document.GetValueAsInt(sectionName, "DateFormat", 0);
            if (Enum.IsDefined(typeof(DateFormat), i))
            {
                this.dateFormat = (DateFormat)i;
            }

            i = document.GetValueAsInt(sectionName, "TimeFormat", 0);
            if (Enum.IsDefined(typeof(TimeFormat), i))
            {
                this.timeFormat = (TimeFormat)i;
            }
        }

        #endregion


        #region ICloneable Members
        /// <summary>
        /// クローンを作成します。
        /// </summary>
        /// <returns>クローン</returns>
        public object Clone()
        {
            // The copy keeps the same stamp and formats, but UseCurrentTime is false again because
            // every constructor sets it so.
            return new DateTimeCharacterNamingItem(this.dateTime, this.isDirectory, this.dateFormat, this.timeFormat);
        }

        internal void UpdateTime()
        {
            // Refreshes the stamp for the next ToString without turning on UseCurrentTime.
            this.dateTime = DateTime.Now;
        }
        #endregion
    }

    /// <summary>
    /// UIで追加可能な各命名規則で使用される命名要素。
    /// この要素同士を組み合わせるため、汎用性はない。
    /// </summary>
    public class CounterCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// Width of the zero-padded output; maxNumber is derived from it, so every change must be
        /// followed by SetMaxNumber.
        /// </summary>
        private int numberOfDigit = 3;
        private int counter;
        private int startNumber;
        //フォルダかどうか
        private bool isDirectory = false;

        /// <summary>
        /// Upper limit used by the Counter setter; SetMaxNumber keeps it in step with
        /// numberOfDigit.
        /// </summary>
        private int maxNumber;

        /// <summary>
        /// カウンタの桁数を表す値を取得します。
        /// </summary>
        public int NumberOfDigit
        {
            get
            {
                return numberOfDigit;
            }
        }

        /// <summary>
        /// カウンタの値を表す値を取得します。
        /// </summary>
        public int Counter
        {
            get
            {
                return counter;
            }
            set
            {
                // Values past Max wrap to 1 rather than being clamped, and values below 1 are
                // raised to 1. With 3 digits (Max 999), 1000 gives 1, 0 gives 1 and 42 stays 42.
                if (value > this.Max)
                {
                    this.counter = 1;
                    return;
                }

                this.counter = Math.Max(1, Math.Min(value, this.Max));
            }
        }

        /// <summary>
        /// カウンタの初期値を表す値を取得します。
        /// </summary>
        public int StartNumber
        {
            get
            {
                return startNumber;
            }
        }

        /// <summary>
        /// カウンタの最大値を表す値を取得します。
        /// </summary>
        public int Max
        {
            get
            {
                return this.maxNumber;
            }
        }
        private readonly Guid typeId = new Guid("3245BA93-C27A-451B-98BF-DB2D13A6798F");

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CounterCharacterNamingItem()
        {
            // Runs with the field default of 3 digits, so Max starts at 999.
            this.SetMaxNumber();
            this.startNumber = 1;
            this.counter = 1;
        }
        private void SetMaxNumber()
        {
            // Ten to the power of the width, minus one: 3 digits gives 999 and 1 digit gives 9.
            this.maxNumber = (int)Math.Pow(10, NumberOfDigit) - 1;
        }

        /// <summary>
        /// 出力名に使用するカウンタ文字列を生成するコンストラクタ。
        /// </summary>
        /// <param name="numberOfDigit">桁数。1以下に設定した場合は1になる。</param>
        /// <param name="counter">初期値</param>
        public CounterCharacterNamingItem(int numberOfDigit, int counter)
        {
            // The width is raised to at least 1. The starting value is stored as given, without
            // the Counter setter's wrap or clamp, and is also recorded as StartNumber.
            this.numberOfDigit = Math.Max(1, numberOfDigit);
            this.counter = counter;
            this.startNumber = counter;
            this.SetMaxNumber();
        }

        /// <summary>
        /// 出力名に使用するカウンタ文字列を生成するコンストラクタ。
        /// </summary>
        /// <param name="numberOfDigit">桁数。1以下に設定した場合は1になる。</param>
        /// <param name="counter">初期値</param>
        public CounterCharacterNamingItem(int numberOfDigit, int counter, bool isDirectory)
        {
            this.numberOfDigit = Math.Max(1, numberOfDigit);
            this.counter = counter;
            this.startNumber = counter;
            this.isDirectory = isDirectory;
            this.SetMaxNumber();
        }

        /// <summary>
        /// 出力名情報を文字列に変換します。
        /// </summary>
        /// <returns>文字列</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // The format string has one 0 per digit, so counter 7 with width 3 prints 007; a value
            // wider than the width prints in full, so 1234 stays 1234.
            for (int i = 0; i < numberOfDigit; ++i) builder.Append("0");
            return this.counter.ToString(builder.ToString());
        }


        #region INamingSchemeItem メンバ

        /// <summary>
        /// アイテムがディレクトリかどうかを返します。
        /// </summary>
        public bool IsDirectory
        {
            get { return this.isDirectory; }
        }

        /// <summary>
        /// アイテムの分類を表する固有のTypeIdを返します。
        /// </summary>
        public Guid TypeId
        {
            get { return this.typeId; }
        }

        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsString(sectionName, "TypeId", this.TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", this.IsDirectory ? 1 : 0);
            // The current counter is saved, not StartNumber, so after Load the saved value becomes
            // the new start.
            document.SetValueAsInt(sectionName, "Counter", this.counter);
            document.SetValueAsInt(sectionName, "NumberOfDigit", this.numberOfDigit);
        }

        public void Load(IniDocument document, string sectionName)
        {
            this.isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) != 0;
            // Missing keys keep the current values. The width read here is not raised to at least
            // 1 as in the constructors, and the counter bypasses the setter.
            this.counter = document.GetValueAsInt(sectionName, "Counter", this.counter);
            this.numberOfDigit = document.GetValueAsInt(sectionName, "NumberOfDigit", this.numberOfDigit);
            this.startNumber = this.counter;
            // Max is recomputed last because it depends on the width just loaded.
            SetMaxNumber();
        }
        #endregion

        #region ICloneable Members

        /// <summary>
        /// クローンを作成します。
        /// </summary>
        /// <returns>クローン</returns>
        public object Clone()
        {
            // The copy's StartNumber becomes the current counter, since this constructor sets both
            // from the same argument.
            return new CounterCharacterNamingItem(numberOfDigit, counter, isDirectory);
        }
        #endregion
    }
}
