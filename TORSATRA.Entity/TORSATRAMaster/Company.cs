namespace TORSATRA.Entity.TORSATRAMaster
{
    /// <summary>
    /// A company trading under a tenant (Entity).
    /// </summary>
    public class Company
    {
        public int Id { get; set; }
        public int EntityId { get; set; }
        public string Name { get; set; }

        public virtual Entity Entity { get; set; }
    }
}
