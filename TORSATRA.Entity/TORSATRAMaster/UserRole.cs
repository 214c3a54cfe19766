namespace TORSATRA.Entity.TORSATRAMaster
{
    /// <summary>
    /// A role given to a user inside one tenant (Entity); the same user may hold other roles elsewhere.
    /// </summary>
    public class UserRole
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string RoleId { get; set; }
        public int EntityId { get; set; }

        public virtual Role Role { get; set; }
        public virtual User User { get; set; }
        public virtual Entity Entity { get; set; }
    }
}
