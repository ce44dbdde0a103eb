/*
 * Memoizes parsed expressions by their source text in a least-recently-used cache and parses only
 * on a miss. A parse failure throws and caches nothing.
 */
namespace Ralbevel.MathExprs {
public class MathExprAstCache {
  public static MathExprAstCache defaultForUnityThread = new MathExprAstCache(1000);

  private LRUCache<string, MathExpr> cache;

  public MathExprAstCache(int size) {
    this.cache = new LRUCache<string, MathExpr>(size);
  }

  public MathExpr GetOrParse(string expr) {
    var ast = cache.GetOrDefault(expr);
    if (ast != null) {
      return ast;
    }

    ast = MathExprParser.Parse(expr);
    cache.Set(expr, ast);

    return ast;
  }

  public void Clear() {
    cache.Clear();
  }
}

}
