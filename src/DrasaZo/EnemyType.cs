namespace DrasaZo
{
    /// <summary>
    /// EnemyType enum value descibes what type of enemy an instance of BaseEnemy should
    /// be created.
    /// </summary>
    public enum EnemyType
    {
        /// <summary>
        /// Types of enemy that BaseEnemy instances can be created as.
        /// </summary>
        Moorey,
        Cone,
        TruffleHunter,
        Bikini,
        SeekerPlus,
        Turret,
        Tank,
        PowerUpHolder
    }
}
