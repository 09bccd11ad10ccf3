/*
 * Named group of parameters with free-form string tags; ToString shows the name and parameter
 * count, leaving the count blank when the list is null.
 */
using System;
using System.Collections.Generic;

namespace InstrumentManager.Core.Models.ParameterModels
{
    [Serializable]
    public class ParameterGroupModel
    {
        public string Name { get; set; }

        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        public List<ParameterModel> Parameters { get; set; }

        public override string ToString()
        {
            return $"{nameof(ParameterGroupModel)} {Name}[{Parameters?.Count}]";
        }
    }
}
