/*
 * Looks up a chapter's colours by using the Level.Fruit value as an index into a fixed table,
 * falling back to the None row for any value outside it.
 */
using UnityEngine;

// The colours of each chapter, which the chapter's fruit names.
public static class ColorService
{
	/// <summary>
	/// A value type, so each lookup hands the caller a copy, and changes to that copy never reach
	/// the table.
	/// </summary>
	public struct ColorProfile
	{
		public Color background;
		public Color block;
		public Color button;
		public Color text;

		/// <summary>
		/// The argument order matches the column order of the table rows below.
		/// </summary>
		public ColorProfile( Color background, Color block, Color button, Color text )
		{
			this.background = background;
			this.block = block;
			this.button = button;
			this.text = text;
		}
	}

	/// <summary>
	/// Each row takes one of these two text colours rather than a colour of its own.
	/// </summary>
	private static readonly Color lightText = new Color( 1f, 1f, 1f );
	private static readonly Color darkText = new Color( 0.2f, 0.16f, 0.12f );

	// One row a fruit, in the order of Level.Fruit: background, block, button, text.
	private static readonly ColorProfile[] profiles = {
		new ColorProfile( new Color( 0.85f, 0.22f, 0.20f ), new Color( 0.98f, 0.90f, 0.85f ), new Color( 0.55f, 0.75f, 0.25f ), darkText ),  // Apple
		new ColorProfile( new Color( 0.98f, 0.85f, 0.30f ), new Color( 1.00f, 0.97f, 0.80f ), new Color( 0.45f, 0.32f, 0.15f ), darkText ),  // Banana
		new ColorProfile( new Color( 0.42f, 0.22f, 0.50f ), new Color( 0.92f, 0.86f, 0.95f ), new Color( 0.35f, 0.60f, 0.25f ), lightText ), // Eggplant
		new ColorProfile( new Color( 0.95f, 0.78f, 0.25f ), new Color( 1.00f, 0.95f, 0.78f ), new Color( 0.60f, 0.70f, 0.20f ), darkText ),  // Carambola
		new ColorProfile( new Color( 0.50f, 0.30f, 0.55f ), new Color( 0.90f, 0.88f, 0.96f ), new Color( 0.50f, 0.70f, 0.30f ), lightText ), // Grapes
		new ColorProfile( new Color( 0.98f, 0.58f, 0.15f ), new Color( 1.00f, 0.92f, 0.80f ), new Color( 0.30f, 0.55f, 0.20f ), darkText ),  // Orange
		new ColorProfile( new Color( 0.70f, 0.82f, 0.30f ), new Color( 0.96f, 0.98f, 0.85f ), new Color( 0.50f, 0.35f, 0.20f ), darkText ),  // Pear
		new ColorProfile( new Color( 0.95f, 0.75f, 0.20f ), new Color( 1.00f, 0.96f, 0.82f ), new Color( 0.25f, 0.55f, 0.30f ), darkText ),  // Pineapple
		new ColorProfile( new Color( 0.90f, 0.25f, 0.18f ), new Color( 1.00f, 0.88f, 0.85f ), new Color( 0.30f, 0.60f, 0.25f ), lightText ), // Tomato
		new ColorProfile( new Color( 0.55f, 0.10f, 0.30f ), new Color( 0.95f, 0.85f, 0.90f ), new Color( 0.35f, 0.55f, 0.25f ), lightText ), // Beetroot
		new ColorProfile( new Color( 0.45f, 0.15f, 0.25f ), new Color( 0.97f, 0.95f, 0.92f ), new Color( 0.40f, 0.55f, 0.25f ), lightText ), // Mangosteen
		new ColorProfile( new Color( 0.90f, 0.25f, 0.55f ), new Color( 0.98f, 0.96f, 0.96f ), new Color( 0.45f, 0.70f, 0.30f ), lightText ), // Dragonfruit
		new ColorProfile( new Color( 0.80f, 0.82f, 0.55f ), new Color( 0.98f, 0.98f, 0.90f ), new Color( 0.40f, 0.45f, 0.25f ), darkText ),  // Noni
		new ColorProfile( new Color( 0.30f, 0.60f, 0.25f ), new Color( 1.00f, 0.88f, 0.88f ), new Color( 0.90f, 0.30f, 0.35f ), lightText ), // Watermelon
		new ColorProfile( new Color( 0.75f, 0.60f, 0.20f ), new Color( 1.00f, 0.96f, 0.85f ), new Color( 0.45f, 0.30f, 0.15f ), darkText ),  // Bacuri
		new ColorProfile( new Color( 0.30f, 0.45f, 0.70f ), new Color( 0.95f, 0.95f, 0.98f ), new Color( 0.95f, 0.60f, 0.20f ), lightText ), // None
	};

	/// <summary>
	/// Rows are matched by position only, so inserting a value into Level.Fruit shifts every later
	/// fruit onto the wrong colours.
	/// </summary>
	public static ColorProfile GetProfileForFruit( Level.Fruit fruit )
	{
		int index = (int)fruit;
		// The table holds 16 rows, so an index of -1 or 16 returns the None row's colours rather
		// than throwing.
		return index >= 0 && index < profiles.Length ? profiles[index] : profiles[(int)Level.Fruit.None];
	}

	/// <summary>
	/// Always gives the dark text colour, whatever the chapter.
	/// </summary>
	public static Color GetStandardTextColor()
	{
		return darkText;
	}
}
