/*
 * Holds a time series of graph points and converts it to and from a versioned binary form.
 * Serialize always writes the newest layout, version 2. Deserialize also reads the older layouts,
 * so the order of fields in both methods must stay in step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia;

namespace QuateVia.player.stats {
	public class GraphData {
		public enum GraphType { dots, bars }

		public class GraphPoint {
			public DateTime date;
			public float y;
			public float z; //In case it is a double data graph (kinda hacky)
			public string extraInfo = string.Empty; //Additional information e.g. in a tooltip that is shown when a bar in the graph is clicked
		}

		public List<GraphPoint> graphPoints = new List<GraphPoint>();
		public float yMax;
		public float zMax;

		public float zMin;

		public string zName;

		public GraphType graphType;

		//For translations
		internal string yName;

		internal DateTime startDate;
		internal DateTime endDate;

		public byte[] Serialize() {
			using (MemoryStream memoryStream = new MemoryStream()) {
				using (BinaryWriter writer = new BinaryWriter(memoryStream)) {

					// The version byte must come first because Deserialize branches on it: below 1
					// it skips z, and below 2 it skips the trailing date range.
					writer.Write((byte)2); //Version 2
					writer.Write(yMax);

					// The count is written as 16 bits and read back with ReadInt16, so both sides
					// must keep the same width.
					writer.Write((short)graphPoints.Count);
					for ( int i = 0; i < graphPoints.Count; i++ ) {
						GraphPoint graphPoint = graphPoints[i];
						writer.Write(graphPoint.date.Ticks);
						writer.Write(graphPoint.y);
						writer.Write(graphPoint.z);
						writer.Write(graphPoint.extraInfo);
					}

					writer.Write(startDate.Ticks);
					writer.Write(endDate.Ticks);

					writer.Flush();
					return memoryStream.ToArray();
				}
			}
		}

		public static GraphData Deserialize(byte[] data) {
			GraphData graphData = new GraphData();
			using ( MemoryStream memoryStream = new MemoryStream(data, 0, data.Length) ) {
				using ( BinaryReader reader = new BinaryReader(memoryStream) ) {

					byte version = reader.ReadByte();
					graphData.yMax = reader.ReadSingle();
					short count = reader.ReadInt16();
					for ( int i = 0; i < count; i++ ) {
						GraphPoint graphPoint = new GraphPoint();
						graphPoint.date = new DateTime(reader.ReadInt64());
						// For data without a stored range (before version 2), the first and last
						// points set the start and end dates. With three points, i==0 sets the
						// start and i==2 sets the end. In version 2 the stored range read
						// afterwards overwrites both.
						if ( i == 0 ) {
							graphData.startDate = graphPoint.date;
						}
						if ( i == count - 1 ) {
							graphData.endDate = graphPoint.date;
						}
						graphPoint.y = reader.ReadSingle();
						if ( version >= 1 ) {
							graphPoint.z = reader.ReadSingle();
						}
						graphPoint.extraInfo = reader.ReadString();
						graphData.graphPoints.Add(graphPoint);
					}
					if ( version >= 2 ) {
						graphData.startDate = new DateTime(reader.ReadInt64());
						graphData.endDate = new DateTime(reader.ReadInt64());
					}
				}
			}
			return graphData;
		}

		/// <summary>
		/// Widens the start/end range to include date. A bound for which IsUnixZeroOrLess is true
		/// is replaced outright, so the first date fed in sets both bounds.
		/// </summary>
		internal void feedDate(DateTime date) {
			if ( startDate.IsUnixZeroOrLess() || date < startDate ) {
				startDate = date;
			}
			if ( endDate.IsUnixZeroOrLess() || date > endDate ) {
				endDate = date;
			}
		}
	}

}
