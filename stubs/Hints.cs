// Stand-in for the game's world-builder SDK: the builder's info and the options the game shows.
using System.Collections.Generic;
using System.Globalization;
using com.zennedex.empire.common.game.hints;
using EmpireCommon.com.zennedex.empire.common.game.hints;

namespace com.zennedex.empire.common.game.hints
{
    public class CDLLInfo
    {
        public readonly string id_, name_, description_, version_;

        public CDLLInfo(string id, string name, string description, string version)
        {
            id_ = id; name_ = name; description_ = description; version_ = version;
        }
    }

    /// <summary>
    /// One option: the game lists it by key and sets its value as text.
    /// </summary>
    public abstract class CDLLHintInfo
    {
        public readonly string key_, name_, description_;
        public string value_;

        protected CDLLHintInfo(string key, string name, string description, string value)
        {
            key_ = key; name_ = name; description_ = description; value_ = value;
        }
    }

    public class CDLLBoolHintInfo : CDLLHintInfo
    {
        public CDLLBoolHintInfo(string key, string name, string description, bool value)
            : base(key, name, description, value ? "true" : "false")
        {
        }
    }

    public class CDLLNumericValueHintInfo : CDLLHintInfo
    {
        /// <summary>
        /// The SDK's last constructor flag; src/ does not show what the game does with it.
        /// </summary>
        public readonly bool flag_;

        public CDLLNumericValueHintInfo(string key, string name, string description, int value, bool flag)
            : base(key, name, description, value.ToString(CultureInfo.InvariantCulture))
        {
            flag_ = flag;
        }
    }

    public class CDLLNumericRangeValueHintInfo : CDLLHintInfo
    {
        public readonly int min_, max_;

        public CDLLNumericRangeValueHintInfo(string key, string name, string description, int min, int max, int value)
            : base(key, name, description, value.ToString(CultureInfo.InvariantCulture))
        {
            min_ = min; max_ = max;
        }
    }

    public class CDLLHints
    {
        public readonly CDLLInfo info_;
        public readonly List<CDLLHintInfo> hints_ = new List<CDLLHintInfo>();

        public CDLLHints(CDLLInfo info)
        {
            info_ = info;
        }

        public void addInfo(CDLLHintInfo hint)
        {
            hints_.Add(hint);
        }

        public string getValue(string key)
        {
            return find(key).value_;
        }

        public void setValue(string key, string value)
        {
            find(key).value_ = value;
        }

        /// <summary>
        /// Looks through the options and into each container's own.
        /// </summary>
        private CDLLHintInfo find(string key)
        {
            foreach (CDLLHintInfo h in hints_)
            {
                if (h.key_ == key) return h;
                CDLLContainerHintInfo c = h as CDLLContainerHintInfo;
                if (c == null) continue;
                foreach (CDLLHintInfo inner in c.hints_)
                {
                    if (inner.key_ == key) return inner;
                }
            }
            throw new KeyNotFoundException("No option " + key);
        }
    }
}

namespace EmpireCommon.com.zennedex.empire.common.game.hints
{
    /// <summary>
    /// A group of options shown together; it holds no value of its own.
    /// </summary>
    public class CDLLContainerHintInfo : CDLLHintInfo
    {
        public readonly uint id_;
        public readonly List<CDLLHintInfo> hints_;

        public CDLLContainerHintInfo(string key, string name, string description, uint id, List<CDLLHintInfo> hints)
            : base(key, name, description, null)
        {
            id_ = id; hints_ = hints;
        }
    }
}
