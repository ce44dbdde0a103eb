/*
 * Holds a multiplayer protocol version as a single integer, so versions compare and hash by that
 * number alone. The server form is the integer as text. The exception is 0, which is written as
 * the fixed legacy string; TryParse maps that string back to 0.
 */
using System;
using System.Net.Sockets;
using UnityEngine;


/* Maximum portable version checking.
 */
public struct MultiplayerVersion : IComparable<MultiplayerVersion>, IEquatable<MultiplayerVersion> {
    private const string legacyVersion = "1.2.44";

    private int num;    // 0 for pre-versioned, 1 onwards for actual versions, so that we can order by
                        // this trivially.

    public MultiplayerVersion(int num) {
        this.num = num;
    }

    public static bool TryParse(string str, out MultiplayerVersion version) {
        // For example, "1.2.44" gives 0 and "7" gives 7. "0" also gives 0, which asString then
        // writes back as the legacy string.
        if( str == legacyVersion ) {
            version = new MultiplayerVersion(0);
            return true;
        }

        return int.TryParse(str, out version.num);
    }

    // version string in form usable on server
    public string asString => this.num == 0 ? legacyVersion : this.num.ToString();

    // version string in human-readable form
    public override string ToString() { return "MultiplayerVersion(" + num + ")"; }

    public override bool Equals(object that) {
        if( that is MultiplayerVersion ) { return Equals((MultiplayerVersion)that); }
        return false;
    }
    public bool Equals(MultiplayerVersion that) { return this.num == that.num; }
    public override int GetHashCode() { return this.num; }
    public static bool operator ==(MultiplayerVersion lhs, MultiplayerVersion rhs) { return lhs.num == rhs.num; }
    public static bool operator !=(MultiplayerVersion lhs, MultiplayerVersion rhs) { return !(lhs == rhs); }

    /// <summary>
    /// Ordering uses only the number, so the legacy version sorts before every positive version.
    /// </summary>
    public int CompareTo(MultiplayerVersion other) {
        if( this.num < other.num ) { return -1; }
        if( this.num > other.num ) { return +1; }
        return 0;
    }
}
