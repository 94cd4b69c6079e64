/*
 * Record of one shield with start and finish times, both of which stay DateTime.MinValue until
 * set.
 */
using MongoDB.Bson;
using System;

namespace NinjaWarriorClassLib.Wrappers
{
	public class NWShieldEntry
	{
		public ObjectId _id = ObjectId.Empty;
		public ObjectId shieldID;
		public DateTime shieldStart;
		public DateTime shieldFinish;

		public NWShieldEntry() { }
	}
}
