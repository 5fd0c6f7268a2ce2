/*
 * Row for one inspection choice, stored per node and route template and convertible to and from
 * InspectionChoice.
 */
using BrilaNor.Core.Models.Enums;
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table(TableNames.InspectionChoice)]

    public class SQLiteInspectionChoice
    {
        [Indexed]
        public string? NodeID { get; set; }

        [Indexed]

        public string? RouteTemplateId { get; set; }


        public string? Answer { get; set; }
        public string? Instruction { get; set; }
        public AlarmStatus Status { get; set; }

        /// <summary>
        /// Builds a new InspectionChoice on each read. RouteTemplateId is not carried over.
        /// </summary>
        public InspectionChoice BusinessObject
        {
            get
            {
                return new InspectionChoice
                {
                    NodeID = NodeID,
                    Answer = Answer,
                    Instruction = Instruction,
                    Status = Status
                };
            }
        }

        /// <summary>
        /// The template id comes from the caller, not from inspectionChoice.
        /// </summary>
        public static SQLiteInspectionChoice FromBusinessObject(InspectionChoice inspectionChoice, string routeTemplateId)
        {
            return new SQLiteInspectionChoice
            {
                NodeID = inspectionChoice.NodeID,
                RouteTemplateId = routeTemplateId,
                Answer = inspectionChoice.Answer,
                Status = inspectionChoice.Status,
                Instruction = inspectionChoice.Instruction
            };
        }
    }
}
