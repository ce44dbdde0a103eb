/// <summary>
/// Mutable integer grid coordinate with value equality on x and y, so Points compare equal by
/// position in lists and hash-based collections.
/// </summary>
public class Point {
  public int x;
  public int y;

  public Point(int x, int y) {
    this.x = x;
    this.y = y;
  }

  public override string ToString() {
    return "" + x + "," + y;
  }

  public override bool Equals(System.Object obj) {
    if (obj == null) return false;
    Point p = obj as Point;
    return p != null && x == p.x && y == p.y;
  }

  public bool Equals(Point p) {
    if (p == null) return false;
    return x == p.x && y == p.y;
  }

  public override int GetHashCode() {
    return x ^ y;
  }
}
