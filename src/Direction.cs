/*
 * Maps the four compass directions to unit grid steps, with NORTH as +y and EAST as +x, and shifts
 * a Point one cell in a given direction.
 */
using System.Collections.Generic;

public class Direction {
  public enum Dir { NORTH, EAST, SOUTH, WEST };
  public static readonly Dir[] values = new List<Dir> { Dir.NORTH, Dir.EAST, Dir.SOUTH, Dir.WEST }.ToArray();

  public static int Dx(Dir dir) {
    switch (dir) {
      case Dir.WEST:
        return -1;
      case Dir.EAST:
        return 1;
      default:
        return 0;
    }
  }

  public static int Dy(Dir dir) {
    switch (dir) {
      case Dir.NORTH:
        return 1;
      case Dir.SOUTH:
        return -1;
      default:
        return 0;
    }
  }

  public static Point Shift(Point pt, Direction.Dir dir) {
    return new Point(pt.x + Dx(dir), pt.y + Dy(dir));
  }
}
