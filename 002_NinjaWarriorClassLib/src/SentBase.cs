/*
 * Common request fields: an account ObjectId and a send time.
 */
using System;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class SentBase
    {
        public ObjectId accountID;
        public DateTime sentAt;

        public SentBase() { }
    }
}
