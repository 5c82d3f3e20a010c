/*
 * Holds one service's settings: limits, type, credentials in ServiceConfig, counters in
 * ServiceStat, and character substitution tables. Which credentials it requires is kept as bit
 * flags in Needs and exposed through three bool properties. Services sort by Name through
 * CompareTo.
 */
using System;
using System.Data.SqlTypes;
using System.Collections.Generic;

namespace valrelio.core.persist {
    public class Service : IComparable<Service> {
        #region ENUMERATIONS
        public enum ServiceType {
            EMAIL = 0,
            PHONE,
            BOTH
        }

        public enum MaxMessagesMode {
            DAILY = 0,
            MONTHLY
        }

        /// <summary>
        /// Each member is a distinct bit, so any combination fits in one value and 0 means none.
        /// For example, USER|NICK = 0x05.
        /// </summary>
        [Flags]
        internal enum ServiceNeeds {
            USER = 0x01,
            PASSWORD = 0x02,
            NICK = 0x04
        }
        #endregion ENUMERATIONS

        #region VARIABLES
        /// <summary>
        /// Backing bits for the three Needs properties; it starts at 0, so a new Service requires
        /// no credentials.
        /// </summary>
        internal ServiceNeeds Needs;
        /// <summary>
        /// SqlInt32 lets Id be Null, which is distinct from 0.
        /// </summary>
        public SqlInt32 Id;
        public string Name;
        public string Url;
        public SqlString Welcome;
        public int MaxRecipiens;
        public int MaxChars;
        public ServiceType Type;
        public int MaxMessages;
        public MaxMessagesMode MMMode;
        public ServiceConfig Config;
        public ServiceStat Stat;
        #endregion VARIABLES

        #region PROPERTIES
        /// <summary>
        /// Setting true ORs the bit in. Setting false XORs it out only when it is set, because XOR
        /// on a clear bit would turn it on. For example, Needs=0x05 and NeedsUsername=false gives
        /// 0x04.
        /// </summary>
        public bool NeedsUsername {
            set {
                if (value) {
                    Needs |= ServiceNeeds.USER;
                } else {
                    if (NeedsUsername) {
                        Needs ^= ServiceNeeds.USER;
                    }
                }
            }
            get {
                return ((Needs & ServiceNeeds.USER) == ServiceNeeds.USER);
            }
        }

        /// <summary>
        /// Same set/clear pattern as NeedsUsername, on bit 0x02.
        /// </summary>
        public bool NeedsPassword {
            set {
                if (value) {
                    Needs |= ServiceNeeds.PASSWORD;
                } else {
                    if (NeedsPassword) {
                        Needs ^= ServiceNeeds.PASSWORD;
                    }
                }
            }
            get {
                return ((Needs & ServiceNeeds.PASSWORD) == ServiceNeeds.PASSWORD);
            }
        }

        /// <summary>
        /// Same pattern again, on bit 0x04.
        /// </summary>
        public bool NeedsNickname {
            set {
                if (value) {
                    Needs |= ServiceNeeds.NICK;
                } else {
                    if (NeedsNickname) {
                        Needs ^= ServiceNeeds.NICK;
                    }
                }
            }
            get {
                return ((Needs & ServiceNeeds.NICK) == ServiceNeeds.NICK);
            }
        }

        /// <summary>
        /// Both dictionaries are created per instance, so they are empty, not null, on a new
        /// Service.
        /// </summary>
        public Dictionary<char, string> CharsToReplace = new Dictionary<char, string>();
        public Dictionary<char, int> CharsToRecount = new Dictionary<char, int>();
        #endregion PROPERTIES

        #region INTERNAL CLASSES
        public class ServiceConfig {
            public SqlString Username;
            public SqlString Password;
            public SqlString Nickname;
        }

        public class ServiceStat {
            public DateTime Date;
            public int Sent;
        }
        #endregion INTERNAL CLASSES

        #region INTERFACE'S METHODS
        /// <summary>
        /// string.CompareTo is culture-sensitive. A null Name on this instance, or a null s, throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(Service s) {
            return Name.CompareTo(s.Name);
        }
        #endregion INTERFACE'S METHODS
    }
}
