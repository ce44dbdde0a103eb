using System;

namespace Ralbevel {
    // The one value of a type that carries no information, for tasks and messages without a result.
    [Serializable]
    public class Unit {
        public static readonly Unit instance = new Unit();
    }
}
