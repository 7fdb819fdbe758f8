/*
 * Lists the gameplay categories that a physics body can be tagged with.
 */
namespace Box2D.Physics
{
    public enum BodyType
    {
        Indestructable,
        Player,
        Enemy,
        Sun,
        Floor,
        Collectible,
        Bullet
    }
}
