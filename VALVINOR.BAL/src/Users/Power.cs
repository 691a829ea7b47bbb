/*
 * Holds one module's rights as six flags plus a key/value scope map, and converts them to and from
 * a single byte. The constructor reads the flags from the low six bits of the byte and parses the
 * scope text, and ToByte packs the flags back into the same bits. GetMaxPower and the
 * parameterless constructor give the all-rights and no-rights cases.
 */
using System;
using System.Collections.Generic;

namespace VALVINOR.BAL.Users
{
    /// <summary>
    /// 权限类
    /// </summary>
    public class Power : IPower
    {
        private string _NO;
        private string _name;
        private bool _Execute;
        private bool _Add;
        private bool _Edit;
        private bool _delete;
        private bool _audit;
        private bool _unAudit;
        private Dictionary<string, string> _scopes;

        /// <summary>
        /// Empty number and name, and byte 0, so all six flags are false and the scope map is
        /// empty.
        /// </summary>
        public Power()
            : this(string.Empty, string.Empty, 0, string.Empty)
        {

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="no">模块编号</param>
        /// <param name="name">模块名称</param>
        /// <param name="powerInt"></param>
        public Power(string no, string name, byte powerInt, string scopes)
        {
            try
            {
                this._NO = no;
                this._name = name;
                // Bit layout: 1 Execute, 2 Add, 4 Edit, 8 Delete, 0x10 Audit, 0x20 UnAudit, with
                // 0x40 and 0x80 ignored. Example: 0x13 gives Execute, Add and Audit.
                this._Execute = (powerInt & 1) > 0;
                this._Add = (powerInt & 2) > 0;
                this._Edit = (powerInt & 4) > 0;
                this._delete = (powerInt & 8) > 0;
                this._audit = (powerInt & 0x10) > 0;
                this._unAudit = (powerInt & 0x20) > 0;
                // Reading Scopes here creates the map through the lazy getter, and Clear leaves it
                // empty before parsing.
                this.Scopes.Clear();
                if (!string.IsNullOrEmpty(scopes))
                {
                    // Groups are the text between angle brackets with empty pieces dropped, so
                    // "<A:1><B|2>" yields "A:1" and "B|2".
                    string[] groups = scopes.Split(new char[] { '<', '>' }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < groups.Length; i++)
                    {
                        // Either ':' or '|' separates the key from the value, and only the first
                        // two parts are used, so "A:1:2" stores A as 1. A group with no separator
                        // has no pair[1] and throws, which ends up in the catch below.
                        string[] pair = groups[i].Split(new char[] { ':', '|' });
                        // A repeated key keeps the value from its last group.
                        if (this.Scopes.ContainsKey(pair[0]))
                        {
                            this.Scopes[pair[0]] = pair[1];
                        }
                        else
                        {
                            this.Scopes.Add(pair[0], pair[1]);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the body is replaced by this one, so the caller sees only
                // this message and not the original exception.
                throw new Exception("权限范围不正确，请重新设置。");
            }
        }

        /// <summary>
        /// 模块编号
        /// </summary>
        public string NO
        {
            get { return this._NO; }
            set { this._NO = value; }
        }

        /// <summary>
        /// 模块名称
        /// </summary>
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// 是否有执行权限
        /// </summary>
        public bool Execute
        {
            get { return this._Execute; }
            set { this._Execute = value; }
        }

        /// <summary>
        /// 是否有增加权限
        /// </summary>
        public bool Add
        {
            get { return this._Add; }
            set { this._Add = value; }
        }

        /// <summary>
        /// 是否有修改权限
        /// </summary>
        public bool Edit
        {
            get { return this._Edit; }
            set { this._Edit = value; }
        }

        /// <summary>
        /// 是否有删除权限
        /// </summary>
        public bool Delete
        {
            get { return this._delete; }
            set { this._delete = value; }
        }

        /// <summary>
        /// 是否有审核权限
        /// </summary>
        public bool Audit
        {
            get { return this._audit; }
            set { this._audit = value; }
        }

        /// <summary>
        /// 是否有反审核权限
        /// </summary>
        public bool UnAudit
        {
            get { return this._unAudit; }
            set { this._unAudit = value; }
        }

        /// <summary>
        /// 权限范围
        /// </summary>
        public Dictionary<string, string> Scopes
        {
            get
            {
                if (this._scopes == null)
                {
                    this._scopes = new Dictionary<string, string>();
                }
                return this._scopes;
            }
        }

        /// <summary>
        /// 0xff sets all six flags, and ToByte on the result returns 0x3F because the two high bits
        /// are not stored.
        /// </summary>
        public static Power GetMaxPower()
        {
            return new Power(string.Empty, string.Empty, 0xff, string.Empty);
        }

        /// <summary>
        /// 转为数据库中存储的类型
        /// </summary>
        /// <returns></returns>
        public byte ToByte()
        {
            // Reverse of the constructor's bit layout, so new Power(n, m, b, s).ToByte() equals b
            // with bits 0x40 and 0x80 cleared.
            byte powerInt = 0;
            if (this._Execute)
            {
                powerInt = (byte)(powerInt | 1);
            }
            if (this._Add)
            {
                powerInt = (byte)(powerInt | 2);
            }
            if (this._Edit)
            {
                powerInt = (byte)(powerInt | 4);
            }
            if (this._delete)
            {
                powerInt = (byte)(powerInt | 8);
            }
            if (this._audit)
            {
                powerInt = (byte)(powerInt | 0x10);
            }
            if (this._unAudit)
            {
                powerInt = (byte)(powerInt | 0x20);
            }
            return powerInt;
        }
    }
}
