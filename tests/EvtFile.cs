/*
 * Builds classic event log records in memory and writes them to a file with a file header before
 * the records and a closing block after them. Add lays out one record: its variable part holds the
 * source, host, SID, strings and data, and each offset in the fixed header is measured from the
 * start of the record. Save then totals the record lengths to fill in the end offset and the next
 * record number.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace BRABEVIO.Tests
{
	/// <summary>
	/// Test helper: writes a classic event log (.evt) file in its stored format, UTF-16 strings,
	/// for SelveDex to read through the event log stand-in.
	/// </summary>
	internal class EvtFile
	{
		private readonly List<byte[]> _records = new List<byte[]>();

		public void Add(string source, int eventId, DateTime time, params string[] strings)
		{
			MemoryStream body = new MemoryStream();
			BinaryWriter w = new BinaryWriter(body);
			w.Write(Encoding.Unicode.GetBytes(source + "\0"));
			w.Write(Encoding.Unicode.GetBytes("HOST1\0"));
			// Pads to a 4-byte boundary before the SID. For example, source "App" takes 8 bytes
			// and "HOST1\0" takes 12, giving 20, which needs no padding.
			while (body.Length % 4 != 0)
				w.Write((byte)0);
			// Offsets count from the start of the record. The fixed fields written ahead of the
			// body take 0x38 bytes, so each body position is shifted by 0x38.
			long sidOffset = 0x38 + body.Length;
			w.Write(new byte[] { 1, 1, 0, 0, 0, 0, 0, 5, 18, 0, 0, 0 }); // S-1-5-18
			long stringOffset = 0x38 + body.Length;
			foreach (string s in strings)
				w.Write(Encoding.Unicode.GetBytes(s + "\0"));
			long dataOffset = 0x38 + body.Length;
			w.Write(new byte[] { 0xAA, 0xBB });
			while (body.Length % 4 != 0)
				w.Write((byte)0);
			// The length counts the fixed fields, the padded body and the 4-byte copy of the
			// length that is written after the body.
			uint length = (uint)(0x38 + body.Length + 4);
			// Whole seconds since 1970-01-01 with no time-zone conversion. For example, 2024-01-01
			// 00:00 gives 19723 days × 86400 = 1704067200.
			uint seconds = (uint)(time - new DateTime(1970, 1, 1)).TotalSeconds;

			MemoryStream rec = new MemoryStream();
			BinaryWriter r = new BinaryWriter(rec);
			r.Write(length);
			r.Write(0x654C664Cu);
			r.Write((uint)(_records.Count + 1));
			r.Write(seconds);
			r.Write(seconds);
			r.Write((uint)eventId);
			r.Write((ushort)4);
			r.Write((ushort)strings.Length);
			r.Write((ushort)0);
			r.Write((ushort)0);
			r.Write(0u);
			r.Write((uint)stringOffset);
			r.Write(12u);
			r.Write((uint)sidOffset);
			r.Write(2u);
			r.Write((uint)dataOffset);
			r.Write(body.ToArray());
			r.Write(length);
			_records.Add(rec.ToArray());
		}

		public void Save(string path)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
			{
				uint end = 0x30;
				foreach (byte[] rec in _records)
					end += (uint)rec.Length;
				uint count = (uint)_records.Count;
				// The end offset is 0x30 plus every record's length. The next record number is
				// count + 1, and the oldest record number is 1, or 0 when no records were added.
				foreach (uint v in new uint[] { 0x30, 0x654C664C, 1, 1, 0x30, end, count + 1, count > 0 ? 1u : 0u, 0x80000, 0, 0, 0x30 })
					w.Write(v);
				foreach (byte[] rec in _records)
					w.Write(rec);
				foreach (uint v in new uint[] { 0x28, 0x11111111, 0x22222222, 0x33333333, 0x44444444, 0x30, end, count + 1, count > 0 ? 1u : 0u, 0x28 })
					w.Write(v);
			}
		}
	}
}
