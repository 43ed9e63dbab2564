namespace Microscopic_Traffic_Simulator___Model.CellularTopologyObjects
{
    /*Distance to the leading car and the change of its speed in the last step*/
    internal struct Gap
    {
        private int length;
        private int followingCarAcceleration;

        internal int Length { get { return length; } }
        internal int FollowingCarAcceleration { get { return followingCarAcceleration; } }

        internal Gap(int length, int followingCarAcceleration)
        {
            this.length = length;
            this.followingCarAcceleration = followingCarAcceleration;
        }

        internal Gap(int length) : this(length, 0) { }
    }
}
