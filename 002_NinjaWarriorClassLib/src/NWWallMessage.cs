/*
 * Wall message record with a WallMessageType, sender, receiver, text and send date, plus gift,
 * challenge and opponent fields and two retaliation flags; _id follows the MongoDB driver's id
 * convention.
 */
using System;
using MongoDB.Bson;
using NinjaWarriorClassLib.Sent;

namespace NinjaWarriorClassLib
{
    public class NWWallMessage
    {
        public ObjectId _id;
        public WallMessageType type;
        public ObjectId senderID;
        public ObjectId receiverID;
        public string message;
        public ObjectId giftID;
        public DateTime dateSent;
        public ObjectId challengeID;
        public ObjectId oppID;
        public string oppDojoName;
        public NWDojoData.DojoRank oppDojoRank;
        public bool oppIsRetaliating;
        public bool hasRetaliated;

        public NWWallMessage() { }
    }
}
