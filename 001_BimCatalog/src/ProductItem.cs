namespace BimCatalog
{
  /// <summary>
  /// A single product as the product endpoint returns it; it carries the fields of a search hit.
  /// </summary>
  public class ProductItem : ProductEntry
  {
  }
}
