/*
 * Top-level container for a list of parameter groups, left null until assigned.
 */
using System.Collections.Generic;

namespace CYRORIX.modals
{
    public class Parameters
    {
        public List<ParameterGroup> ParameterGroups;
    }
}
