/*
 * Request naming a wall by ObjectId, with a WallFilter and a last-checked time.
 */
using System;
using MongoDB.Bson;

namespace NinjaWarriorClassLib.Sent
{
    public class NWGetWallMessageParams : SentBase
    {
        public ObjectId reqWallID;
        public WallFilter reqFilter;
        public DateTime lastChecked;

        public NWGetWallMessageParams() { }
    }
}
