namespace Selritro.Core.Common.CommonEnums
{
    /// <summary>
    /// Product kinds told apart by a list item's TypeId. Merch takes 6, the value that
    /// CollectionItemType leaves free between User and List.
    /// </summary>
    public enum ProductType
    {
        Merch = 6
    }
}
