/*
 * Value type holding a selling feature's ID, Name and ITMFeatureID; assigning it copies all three
 * properties.
 */
namespace Tetra.FeatureRepository {
    internal struct FlexeraSellFeatureInformation {
        /// <summary>
        /// Selling feature's ID.
        /// </summary>
        internal string ID {
            get;
            set;
        }
        internal string Name {
            get;
            set;
        }

        internal int ITMFeatureID {
            get;
            set;
        }
    }
}
