using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CatalogPlugins;
using Newtonsoft.Json.Linq;

namespace BimCatalog
{
  /// <summary>
  /// A node of one of the BIMobject filter trees (brands, categories, classifications ...). A top-level node reads
  /// its tree from the filter endpoint on first use and keeps it; a search in a node filters by the node's id.
  /// </summary>
  public class BimCategory : ICatalogCategory
  {
    private string _path;
    private string _filterStart;
    private bool _hasChildren;
    private Func<string, Task<string>> _getJson;

    public string Name { get; set; }

    public string Id { get; set; }

    public BimCategory[] Children { get; set; }

    public string ProductSearchQuery => _filterStart + Id;

    public void Initialize(string path, string filterStart, bool hasChildren, Func<string, Task<string>> getJson, bool isTopLevel)
    {
      _path = path;
      _filterStart = filterStart;
      _hasChildren = hasChildren;
      _getJson = getJson;
    }

    public async Task<IEnumerable<ICatalogCategory>> GetChildrenAsync()
    {
      // Only a top-level node has no children yet; its nodes get theirs when read.
      return Children = Children ?? ReadNodes(JObject.Parse(await _getJson(_path))["data"]);
    }

    private BimCategory[] ReadNodes(JToken nodes)
    {
      // Only trees with children carry nested "children" arrays; the nodes of a flat list are leaves.
      return nodes.Select(node =>
      {
        var category = new BimCategory
        {
          Name = node.Value<string>("name"),
          Id = node.Value<string>("id"),
          Children = _hasChildren && node["children"] != null ? ReadNodes(node["children"]) : new BimCategory[0]
        };
        category.Initialize(_path, _filterStart, _hasChildren, _getJson, false);
        return category;
      }).ToArray();
    }
  }
}
