/*
 * Describes a machine asset as a tree of shafts, each holding bearings, each holding measurement
 * locations, and derives names and a coordinate lookup from that tree.
 * CreateMeasurementLocationNames walks shafts in list order, numbering them from 1. For every
 * location it writes a coordinate name and a full name, and it rebuilds MeasurementLocationNames
 * from scratch. GetMeasurementLocationCoordinateMap walks the same tree to key each location's
 * coordinates by its id. Both methods expect the Shafts, Bearings and MeasurementLocations lists
 * to be non-null.
 */
using System.Collections.Generic;
using BrilaNor.Core.Extensions;
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace BrilaNor.Core.Models.AssetModels
{
    public class AssetModel
    {

        public string AssetImageName { get; set; }

        public string Name { get; set; }

        public List<Shaft> Shafts { get; set; }

        public List<string> MeasurementLocationNames { get; private set; }
        /// <summary>
        /// Example: bearing position 3 with a Horizontal location on the second shaft, side "de",
        /// gives coordinate name "3H", location name "03H 2 DE" and list entry "03H DE". List
        /// entries leave out the shaft number, so equal positions on two shafts give duplicate
        /// entries. The context argument is not read.
        /// </summary>
        internal void CreateMeasurementLocationNames(StreamingContext context)
        {
            this.MeasurementLocationNames = new List<string>();
            var shaftNum = 1;
            foreach (var shaft in this.Shafts)
            {
                foreach (var bearing in shaft.Bearings)
                {
                    // The side text comes from the enum's EnumMember value, upper-cased, so it is
                    // "DE" or "NDE".
                    string side = bearing.SideOfShaft.GetEnumMemberAttrValue().ToUpper();
                    foreach (var mllocation in bearing.MeasurementLocations)
                    {
                        // Stays empty for a numeric orientation outside the five named cases.
                        string typeOrientation = "";
                        switch (mllocation.Orientation)
                        {
                            case AngularOrientation.Axial:
                                typeOrientation = "A";
                                break;
                            case AngularOrientation.Horizontal:
                                typeOrientation = "H";
                                break;
                            case AngularOrientation.Vertical:
                                typeOrientation = "V";
                                break;
                            case AngularOrientation.Radial:
                                typeOrientation = "R";
                                break;
                            case AngularOrientation.Radial90:
                                typeOrientation = "R90";
                                break;
                        }
                        // The coordinate name uses the unpadded position ("3H"), while the
                        // location name below uses two digits ("03H"). LocationCoordinates must
                        // already be set.
                        mllocation.LocationCoordinates.Name = $"{bearing.BearingPosition}{typeOrientation}";
                        var positionNum = bearing.BearingPosition.ToString("D2");
                        mllocation.Name = $"{positionNum}{typeOrientation} {shaftNum} {side}";
                        this.MeasurementLocationNames.Add(positionNum + typeOrientation + " " + side);
                    }
                }
                shaftNum++;
            }
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate or null MeasurementLocationId. Because that id is
        /// excluded from JSON, it must be assigned in code before this is called.
        /// </summary>
        public Dictionary<string, XYCoordinate> GetMeasurementLocationCoordinateMap()
        {
            var measurementLocationCoordinateMap = new Dictionary<string, XYCoordinate>();
            foreach (var shaft in Shafts)
                foreach (var bearing in shaft.Bearings)
                    foreach (var measurementLocation in bearing.MeasurementLocations)
                    {
                        measurementLocationCoordinateMap.Add(measurementLocation.MeasurementLocationId, measurementLocation.LocationCoordinates);
                    }
            return measurementLocationCoordinateMap;
        }

        public class Shaft
        {
            public int FixedSpeedRpm { get; set; }

            public long Ratio { get; set; }

            public List<Bearing> Bearings { get; set; }
        }

        public class Bearing
        {
            public int BearingPosition { get; set; }

            public SideOfShaft SideOfShaft { get; set; }

            public List<MeasurementLocationModel> MeasurementLocations { get; set; }
        }

        public class MeasurementLocationModel
        {
            /// <summary>
            /// Not read from or written to JSON; CreateMeasurementLocationNames fills it.
            /// </summary>
            [JsonIgnore]
            public string Name { get; set; }

            [JsonIgnore]
            public string MeasurementLocationId { get; set; }

            public XYCoordinate LocationCoordinates { get; set; }

            public AngularOrientation Orientation { get; set; }

            public MeasurementTypeModel MeasurementTypeModel { get; set; }
        }


        /// <summary>
        /// The EnumMember values give the lower-case text form of each orientation.
        /// </summary>
        public enum AngularOrientation
        {

            [EnumMember(Value = "axial")]
            Axial = 0,
            [EnumMember(Value = "horizontal")]
            Horizontal = 1,
            [EnumMember(Value = "vertical")]
            Vertical = 2,
            [EnumMember(Value = "radial")]
            Radial = 3,
            [EnumMember(Value = "radial90")]
            Radial90 = 4
        }

        public enum MeasurementTypeModel
        {

            [EnumMember(Value = "quickcollect3in1")]
            QuickCollect3in1 = 0,
            [EnumMember(Value = "velocity")]
            Velocity = 1,
            [EnumMember(Value = "envelope_3")]
            E3 = 2,
            [EnumMember(Value = "envelope_2")]
            E2 = 3,
            [EnumMember(Value = "temperature")]
            Temperature = 4
        }

        /// <summary>
        /// CreateMeasurementLocationNames upper-cases these values into location names.
        /// </summary>
        public enum SideOfShaft
        {
            [EnumMember(Value = "de")]
            DrivenEnd = 0,

            [EnumMember(Value = "nde")]
            NonDrivenEnd = 1
        }
    }
}
