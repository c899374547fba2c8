namespace DalraVia.Models;

public class Article
{
    public string Title { get; set; }
    /// <summary>Null when the article has no image; the page then shows a skeleton placeholder.</summary>
    public string ImageUrl { get; set; }
    public DateTime FormattedModifiedDate { get; set; }
    /// <summary>The teaser and body as HTML.</summary>
    public string TeaserAndBody { get; set; }
}
