/*
 * Converts between the XML DTOs and the in-memory models in both directions, level by level:
 * container and MeterState, group and ParameterGroupModel, parameter and ParameterModel. Each
 * level maps its children through the method for the level below. DTO fields that have no model
 * property travel in the model's Tags under fixed keys, and ToDto reads them back by the same
 * keys, so renaming a key on one side loses the value. Parameter values travel as one
 * comma-separated string. GetNumberOfRegistersPerItem gives the Modbus register width of one
 * element.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using InstrumentManager.Contracts.Conventions;
using InstrumentManager.Core.Contracts;
using InstrumentManager.Core.Contracts.Meters;
using InstrumentManager.Core.Dto;
using InstrumentManager.Core.Models.MeterValues;
using InstrumentManager.Core.Models.ParameterModels;
using InstrumentManager.Core.Utilities;

namespace InstrumentManager.Core.Extensions
{
    public static class DtoExtensions
    {
        #region MeterState

        /// <summary>
        /// ParameterGroups must not be null, because Select on it would throw. Both objects get the
        /// same SiteInformation instance, so edits through one show in the other.
        /// </summary>
        public static MeterState FromDto(this ParameterContainerDto dto)
        {
            return new MeterState
            {
                Version = dto.Version,
                ParameterGroups = dto.ParameterGroups.Select(FromDto).ToList(),
                SiteInformation = dto.SiteInformation
            };
        }

        /// <summary>
        /// GroupCount is not set, so a container built here carries no group count.
        /// </summary>
        public static ParameterContainerDto ToDto(this MeterState model)
        {
            return new ParameterContainerDto
            {
                Version = model.Version,
                ParameterGroups = model.ParameterGroups.Select(ToDto).ToList(),
                SiteInformation = model.SiteInformation
            };
        }

        #endregion

        #region ParameterGroup

        /// <summary>
        /// GroupId and GroupType are stored as tags even when they are null. ParameterCount is not
        /// carried over.
        /// </summary>
        public static ParameterGroupModel FromDto(this ParameterGroupDto dto)
        {
            return new ParameterGroupModel
            {
                Name = dto.Name,
                Parameters = dto.Parameters.Select(FromDto).ToList(),
                Tags =
                {
                    { "GroupId",   dto.GroupId },
                    { "GroupType", dto.GroupType },
                }
            };
        }

        /// <summary>
        /// A missing tag makes FirstOrDefault return a default pair whose Value is null, which
        /// leaves the attribute null.
        /// </summary>
        public static ParameterGroupDto ToDto(this ParameterGroupModel model)
        {
            return new ParameterGroupDto
            {
                Name = model.Name,
                Parameters = model.Parameters.Select(ToDto).ToList(),
                GroupId = model.Tags.FirstOrDefault(x => x.Key == "GroupId").Value,
                GroupType    = model.Tags.FirstOrDefault(x => x.Key == "GroupType").Value,
            };
        }

        #endregion

        #region Parameter

        /// <summary>
        /// Source becomes UnitType while Unit is kept only as a string tag. The read/write mode is
        /// reduced to IsReadOnly.
        /// </summary>
        public static ParameterModel FromDto(this ParameterDto dto)
        {
            var model = new ParameterModel
            {
                Name           = dto.Name,
                Type           = dto.Type,
                LotSize        = dto.LotSize,
                IsReadOnly     = dto.IsReadOnly,
                UnitType       = (PhysicalPropertyType) dto.Source,
                Options        = (ParameterOptions) dto.Options,
                ModbusId       = dto.ModbusId,
                Elements       = dto.Elements,
                Tags =
                {
                    { "Array",         dto.Array },
                    { "Page",          dto.Page },
                    { "Offset",        dto.Offset },
                    { "Mask",          dto.Mask },
                    { "Family",        dto.Family },
                    { "Unit",          dto.Unit.ToString() },
                    { "DisplayFormat", dto.DisplayFormat },
                    { "Id",            dto.Id.ToString() },
                }
            };
            // Values is indexed immediately afterwards, so this call must stay before the loop.
            model.Initialize();
            // Value must not be null. Extra parts are dropped and missing parts leave their
            // elements as they are; for example, "1,2,3" with two elements stores 1 and 2.
            var valueParts = dto.Value.Split(',');
            for (int index = 0; index < valueParts.Length && index < model.Values.Length; index++)
            {
                var valueString = valueParts[index];
                double value;
                try
                {
                    // "NAN" in any letter case is stored as 0.
                    if (valueString.Equals("NAN", System.StringComparison.OrdinalIgnoreCase))
                    {
                        value = 0;
                    }
                    else if (valueString.StartsWith("0x"))
                    {
                        // Only a lowercase "0x" prefix takes this path, parsing hex as Int32, so
                        // "0x1F" gives 31 and "0xFFFFFFFF" gives -1.
                        value = (int)(new Int32Converter().ConvertFromString(valueString));
                    }
                    else if (double.TryParse(valueString, NumberStyles.Any, Formatting.Invariant, out var numericValue))
                    {
                        value = numericValue;
                    }
                    else
                    {
                        value = Convert.ToDouble(valueString);
                    }
                }
                catch
                {
                    // Any parse failure stores 0, so unreadable text looks the same as a stored
                    // zero.
                    value = 0;
                }
                model.Values[index].Numeric = value;
            }
            return model;
        }

        /// <summary>
        /// Reverses FromDto, reading the unmapped DTO fields back from Tags.
        /// </summary>
        public static ParameterDto ToDto(this ParameterModel model)
        {
            // A missing or non-numeric Id tag becomes 0 in the DTO.
            model.Tags.TryGetValue("Id", out var idString);
            // int.Parse on Unit throws when the tag is missing or not numeric, and FromDto always
            // writes that tag. Values are written with the invariant format and joined with
            // commas, which FromDto splits again.
            return new ParameterDto
            {
                Name           = model.Name,
                Type           = model.Type,
                LotSize        = model.LotSize,
                ReadWriteStatus = model.IsReadOnly ? ReadWriteStatus.Read : ReadWriteStatus.ReadWrite,
                Source         = (int) model.UnitType,
                Options        = (int) model.Options,
                ModbusId       = model.ModbusId,
                Elements       = model.Elements,
                Array          = model.Tags.FirstOrDefault(x => x.Key == "Array").Value,
                Page           = model.Tags.FirstOrDefault(x => x.Key == "Page").Value,
                Offset         = model.Tags.FirstOrDefault(x => x.Key == "Offset").Value,
                Mask           = model.Tags.FirstOrDefault(x => x.Key == "Mask").Value,
                Family         = model.Tags.FirstOrDefault(x => x.Key == "Family").Value,
                Unit           = int.Parse(model.Tags.FirstOrDefault(x => x.Key == "Unit").Value),
                DisplayFormat  = model.Tags.FirstOrDefault(x => x.Key == "DisplayFormat").Value,
                Id             = (idString != null && int.TryParse(idString, out var id)) ? id : 0,
                Value = string.Join(",", model.Values.Select(x => x.Numeric.ToString(Formatting.Invariant))),
            };
        }

        /// <summary>
        /// Returns how many 16-bit Modbus registers one element takes: 2 for strings or when
        /// ModbusULong is set, otherwise 1.
        /// </summary>
        public static int GetNumberOfRegistersPerItem(this IParameter parameter)
        {
            var type = parameter.Type;
            var options = parameter.Options;
            // The string check comes first, so a string takes 2 registers whatever its options
            // are.
            if (type == ParameterType.String)
            {
                return 2;
            }
            if (options.HasFlag(ParameterOptions.ModbusULong))
            {
                return 2;
            }
            return 1;
        }
        #endregion
    }
}
