/*
 * Enumerates bullet owners, enemy kinds and powerup effects; PowerupEffect values are numbered
 * explicitly from zero.
 */
namespace Entities
{
    public enum BulletOwner
    {
        Player,
        Player2,
        Enemy
    }

    public enum EnemyType
    {
        Turret,
        Ship,
        Boss
    }

    public enum PowerupEffect
    {
        None = 0,
        FasterBullets = 1,
        Bomb = 2,
        ExtraBullets = 3

    }
}
