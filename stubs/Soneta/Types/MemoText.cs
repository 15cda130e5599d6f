// Stand-in for the ERP host: MemoText, a multi-line text value.
using System;

namespace Soneta.Types
{
    /// <summary>Wraps a string; default(MemoText) is the empty text.</summary>
    public struct MemoText : IEquatable<MemoText>
    {
        readonly string text;

        public MemoText(string text) { this.text = text; }

        public static explicit operator MemoText(string text) => new MemoText(text);

        public bool Equals(MemoText other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is MemoText m && Equals(m);
        public override int GetHashCode() => ToString().GetHashCode();

        /// <summary>The text itself; never null.</summary>
        public override string ToString() => text ?? "";

        /// <summary>The text is stored as it is.</summary>
        public static MemoText Parse(string s) => new MemoText(s);
    }
}
