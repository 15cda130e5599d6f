// Stand-in for the ERP host: the business module (dictionary, configuration nodes, operators, attachments).
using System.IO;
using System.Linq;
using Soneta.Business.App;

namespace Soneta.Business.Db
{
    public class BusinessModule : Module
    {
        public static BusinessModule GetInstance(ISessionable o) => o.Session.GetModule<BusinessModule>();
        public DictionaryTable Dictionary => Tbl<DictionaryTable>("Dictionary");
        public CfgNodeTable CfgNodes => Tbl<CfgNodeTable>("CfgNodes");
        public OperatorTable Operators => Tbl<OperatorTable>("Operators");
        public Table<Attachment> Attachments => Tbl<Table<Attachment>>("Attachments");
    }

    public class DictionaryTable : Table<DictionaryItem>
    {
        /// <summary>The values a feature offers: its category is "F." + the feature's name.</summary>
        public string[] GetValues(string category) =>
            this.Cast<DictionaryItem>().Where(d => d.Category == category).Select(d => d.Path).ToArray();
    }

    /// <summary>One entry of the dictionary; an entry under a Parent makes a path "group/subgroup".</summary>
    public class DictionaryItem : Row
    {
        public DictionaryItem() { }
        // The add-on passes 0 as the second argument; nothing here uses it.
        public DictionaryItem(string category, int flags) { Category = category; }
        public string Category { get; set; }
        public string Value { get; set; }
        public DictionaryItem Parent { get; set; }
        public string Path => Parent == null ? Value : Parent.Path + "/" + Value;
        public override string ToString() => Path;
    }

    public class CfgNodeTable : Table<CfgNode>
    {
        /// <summary>The configuration root, made on first use when the database has none.</summary>
        public CfgNode Root
        {
            get
            {
                var root = (CfgNode)GetNext();
                if (root == null) AddRow(root = new CfgNode());
                return root;
            }
        }
    }

    /// <summary>A configuration node; its settings are features (e.g. the history feature NormaMiesieczna).</summary>
    public class CfgNode : Row { }

    public class OperatorTable : Table<Operator>
    {
        public UniqueKey<Operator> ByName => new UniqueKey<Operator>(this, "Name");
    }

    public enum AttachmentType { File }

    /// <summary>A file attached to a row: its name and content.</summary>
    public class Attachment : Row
    {
        public Attachment() { }
        public Attachment(Row parent, AttachmentType type) { Parent = parent; Type = type; }
        public Row Parent { get; set; }
        public AttachmentType Type { get; set; }
        public string Name { get; set; }
        public byte[] Data { get; set; }

        public void LoadFromStream(Stream stream)
        {
            var m = new MemoryStream();
            stream.CopyTo(m);
            Data = m.ToArray();
        }
        public Stream SaveToStream() => new MemoryStream(Data ?? new byte[0]);
        public override string ToString() => Name;
    }

    /// <summary>The attachments of one row (row.Attachments).</summary>
    public class AttachmentSet : SubTable<Attachment>
    {
        public AttachmentSet(Row parent) : base(BusinessModule.GetInstance(parent).Attachments, new FieldCondition.Equal("Parent", parent)) { }
    }
}
