/*
 * Describes a named input role that an algorithm needs, with a minimum and maximum number of
 * assignments. Listeners can learn when the role is assigned to a subregion:
 * Subregion.AlgorithmRole calls internalAssignedToSubregion, which raises Assigned.
 */
using System;

namespace dynamics.model
{
    public class AlgorithmInput
    {
        private string m_roleName;
        private int m_minimum;
        private int m_maximum;
        /// <summary>
        /// The one-argument form makes the role required exactly once, with minimum and maximum
        /// both 1.
        /// </summary>
        public AlgorithmInput(string roleName)
        {
            m_roleName = roleName;
            m_minimum = 1;
            m_maximum = 1;
        }
        public AlgorithmInput(string roleName, int minimum, int maximum)
        {
            // Zero is allowed here and matches the Optional marker.
            if (minimum < 0)
            {
                throw new ArgumentException("negative values not allowed for minimum");
            }
            // The only value below zero that passes is -1, the Unlimited marker.
            if (maximum < -1)
            {
                throw new ArgumentException("negative values not allowed for maximum");
            }
            m_roleName = roleName;
            m_minimum = minimum;
            m_maximum = maximum;
        }
        public string RoleName { get { return m_roleName; } }
        public int Minimum { get { return m_minimum; } }
        public int Maximum { get { return m_maximum; } }

        /// <summary>
        /// Special value to indicate that a role is optional.
        /// </summary>
        public static int Optional = 0;
        /// <summary>
        /// Special value to indicate that a role can be assigned an unlimited amount.
        /// </summary>
        public static int Unlimited = -1;

        public delegate void AssignedEventHandler(AlgorithmInput algorithmInput, Subregion subregion);

        public event AssignedEventHandler Assigned;
        /// <summary>
        /// Raises Assigned with this role and the given subregion; with no subscribers it does
        /// nothing.
        /// </summary>
        public void internalAssignedToSubregion(Subregion subregion)
        {
            if (null != Assigned)
            {
                Assigned(this, subregion);
            }
        }

        public override string ToString() { return m_roleName; }
    }
}
