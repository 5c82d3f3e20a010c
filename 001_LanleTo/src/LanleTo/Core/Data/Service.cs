/*
 * Holds one service's description: its limits, contact type, per-character tables, messages,
 * credentials and send statistics. The three credential requirements share the single Needs flag
 * field, which the NeedsUsername, NeedsPassword and NeedsNickname properties read and change one
 * bit at a time. Services order by Name through CompareTo, so a List<Service> can be sorted
 * alphabetically.
 */
using System;
using System.Data.SqlTypes;
using System.Collections.Generic;

namespace LanleTo.Core.Data
{
    public class Service: IComparable<Service>
    {
        /// <summary>
        /// Values are distinct powers of two so they combine in one field, e.g. USER | NICK is 5
        /// and PASSWORD alone is 2.
        /// </summary>
        internal enum ServiceNeeds
        {
            USER = 1,
            PASSWORD = 2,
            NICK = 4
        }

        public enum ServiceType
        {
            EMAIL,
            PHONE,
            BOTH
        }

        public enum MaxMessagesMode
        {
            DAILY,
            MONTHLY
        }

        internal ServiceNeeds Needs;
        public SqlInt32 Id;
        public string Name;
        public string Url;
        public SqlString Welcome;
        public int MaxRecipiens;
        public int MaxChars;
        public ServiceType Type;
        public int MaxMessages;
        public MaxMessagesMode MMMode;

        /// <summary>
        /// Both tables start empty, so callers can add entries without a null check.
        /// </summary>
        public Dictionary<char, string> CharsToReplace = new Dictionary<char, string>();
        public Dictionary<char, int> CharsToRecount = new Dictionary<char, int>();
        public List<Message> Messages = new List<Message>();
        public ServiceConfig Config;
        public ServiceStat Stat;
        public LastMessage LastMessage;

        public bool NeedsUsername
        {
            get
            {
                // Masking isolates the USER bit, so other set flags do not affect the result.
                return ((this.Needs & ServiceNeeds.USER) == ServiceNeeds.USER);
            }
            set
            {
                if (value)
                {
                    this.Needs |= ServiceNeeds.USER;
                }
                else if (this.NeedsUsername)
                {
                    // Clearing only happens when the bit is set, and &= ~USER removes just that
                    // bit, e.g. Needs 7 becomes 6.
                    this.Needs &= ~(ServiceNeeds.USER);
                }
            }
        }

        public bool NeedsPassword
        {
            get
            {
                return ((this.Needs & ServiceNeeds.PASSWORD) == ServiceNeeds.PASSWORD);
            }
            set
            {
                if (value)
                {
                    this.Needs |= ServiceNeeds.PASSWORD;
                }
                else if (this.NeedsPassword)
                {
                    // Same pattern as NeedsUsername; clearing PASSWORD from 3 leaves 1.
                    this.Needs &= ~(ServiceNeeds.PASSWORD);
                }
            }
        }

        public bool NeedsNickname
        {
            get
            {
                return ((this.Needs & ServiceNeeds.NICK) == ServiceNeeds.NICK);
            }
            set
            {
                if (value)
                {
                    this.Needs |= ServiceNeeds.NICK;
                }
                else if (this.NeedsNickname)
                {
                    // Clearing NICK from 5 leaves 1 and keeps USER.
                    this.Needs &= ~(ServiceNeeds.NICK);
                }
            }
        }

        public int CompareTo(Service s)
        {
            // string.CompareTo compares using the current culture; a null Name on this instance or
            // a null argument throws NullReferenceException.
            return Name.CompareTo(s.Name);
        }

        public class ServiceConfig
        {
            public SqlString Username;
            public SqlString Password;
            public SqlString Nickname;
        }

        public class ServiceStat
        {
            public DateTime Date;
            public int Sent;
        }
    }
}
