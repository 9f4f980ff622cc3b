/*
 * Shared base that gives each entity an int key and creation and update timestamps.
 */
namespace RentApartment.Core.Entities;

public abstract class EntityBase
{
    public int Id { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime? UpdatedAt { get; set; }
}
