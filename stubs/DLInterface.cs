// The codeplug document interfaces. Interfaces only: the host hands the document in.
namespace CMT.DL.Interface
{
    public interface IDLDocument
    {
        INode Root { get; }
    }

    public interface INode
    {
        INode GetNode(string path);

        IField GetField(string name);
    }

    public interface IField
    {
    }

    public interface IStrField : IField
    {
        string Value { get; }
    }
}
