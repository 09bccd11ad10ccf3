/*
 * Named group of parameter records, with its count, id and type kept as plain strings.
 */
using System.Collections.Generic;

namespace CYRORIX.modals
{
    public class ParameterGroup
    {
        public string Name { get; set; }
        public string ParameterCount { get; set; }
        public string GroupID { get; set; }
        public string GroupType { get; set; }
        public List<ParameterDataRecord> Parameters { get; set; }
    }
}
