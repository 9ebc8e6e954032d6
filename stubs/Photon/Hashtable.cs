// Stand-in for Photon's ExitGames.Client.Photon.Hashtable (PUN / Photon's client library), not the
// real SDK: a plain dictionary whose indexer reads null for a missing key, as Photon's does.
// No UnityEngine dependency: PhotonServer compiles this file too.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public Hashtable(int capacity) : base(capacity) { }

        /// <summary>Reads null for a key that is not there; setting adds or replaces.</summary>
        public new object this[object key]
        {
            get { return key != null && TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }
}
