/*
 * Maps a functional location row in adhoc_route_functional_locations, keyed by id and indexed by
 * plant, and converts it to and from FunctionalLocation.
 */
using SQLite;

namespace BrilaNor.Core.Models.SQLite
{
    [Table("adhoc_route_functional_locations")]
    public class SQLiteAssetsFunctionalLocationNode
    {
        [PrimaryKey, Column("id")]
        public string Id { get; set; }
        [Column("name")]
        public string Name { get; set; }
        [Column("description")]
        public string Description { get; set; }
        [Indexed, Column("plant_id")]
        public string PlantId { get; set; }

        public FunctionalLocation ToBusinessObject()
        {
            return new FunctionalLocation {
                Id = Id,
                Name = Name,
                Description = Description,
                PlantId = PlantId
            };
        }

        /// <summary>
        /// PlantId is taken from the argument, not from fl.PlantId, so the caller decides which
        /// plant the stored row belongs to.
        /// </summary>
        public static SQLiteAssetsFunctionalLocationNode FromFunctionalLocation(FunctionalLocation fl, string plantId)
        {
            return new SQLiteAssetsFunctionalLocationNode {
                Id = fl.Id,
                Name = fl.Name,
                Description = fl.Description,
                PlantId = plantId
            };

        }
    }
}
