// A source of game time, in seconds.
public interface Clock
{
  float time { get; }
}
