/*
 * Names a functional location, with its description and the id of the plant it belongs to.
 */
namespace BrilaNor.Core.Models;

public class FunctionalLocation
{
    public string Id { get; set; }
    
    public string Name { get; set; }    

    public string Description { get; set; }    

    public string PlantId { get; set; }    
}
