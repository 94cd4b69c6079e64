/*
 * Common reply fields: an ErrorCode, a reply time and an _id, all at their defaults until set.
 */
using System;
using MongoDB.Bson;

namespace NinjaWarriorClassLib
{
    public class ReplyBase
    {
        public ErrorCode errorCode;
        public DateTime repliedAt;
        public ObjectId _id;

        public ReplyBase() { }
    }
}
