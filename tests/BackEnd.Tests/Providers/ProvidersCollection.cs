using Xunit;

namespace BackEnd.Tests.Providers
  {
  /// <summary>
  /// The Providers tests share their databases, lists and caches, so they run one at a time; and
  /// after the other collections, because once a test makes a Page, Mono reads configuration
  /// from its web configuration instead of the test assembly's config.
  /// </summary>
  [CollectionDefinition ("Providers", DisableParallelization = true)]
  public class ProvidersCollection { }
  }
