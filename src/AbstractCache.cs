/*
 * An abstract string cache; GetOrCreate reads with GetOrNull and, on a miss, calls the factory and
 * stores its result with Set.
 */
using System;

public abstract class AbstractCache
{
  public abstract void Set( string key, string value, int lifetimeSeconds );

  public abstract string GetOrNull( string key );

  public string GetOrCreate( string key, int lifetimeSeconds, Func<string> create )
  {
    string cached = this.GetOrNull( key );
    // A stored null counts as a miss, so create runs again on every such call.
    if( cached == null )
    {
      cached = create();
      this.Set( key, cached, lifetimeSeconds );
    }
    return cached;
  }

  public abstract bool Has( string key );

  public abstract void Delete( string key );
}
