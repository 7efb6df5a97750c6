namespace VMS
{
    /// <summary>
    /// An e-map: its floor, its area and its name.
    /// </summary>
    public class MapInfo
    {
        public MapInfo(string floorId, string areaId, string name)
        {
            FloorId = floorId;
            AreaId = areaId;
            Name = name;
        }

        public string FloorId { get; set; }
        public string AreaId { get; set; }
        public string Name { get; set; }
    }
}
