/*
 * Kinds of file stream, numbered from zero in declaration order, so Unknown is zero and is the
 * default.
 */
namespace Dornebex.Noah.Lib.Tools.Ntfs
{
    public enum FileStreamType
    {
        Unknown,
        Data,
        ExtendedAttributes,
        SecurityData,
        AlternateDataStream,
        Link,
        PropertyData,
        ObjectId,
        ReparseData,
        SparseBlock,
        TransactionData
    }

}
