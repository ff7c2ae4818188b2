/*
 * Checks record serialization by writing an ID into a fresh record, turning it into bytes and
 * parsing those into a second record.
 */
using AuroraCellTracker.RenreMex;
using Xunit;

namespace AuroraCellTracker.Tests {
    public class BinaryTypeStructLormevoTests {
        static string RoundTrip(string id) {
            var sent = new BinaryTypeStructLormevo();
            sent.InitializeBinaryTypeStructLormevo();
            sent.SetString(id);
            var received = new BinaryTypeStructLormevo();
            received.SelfStructFromByte(sent.StCellStructToByte());
            return received.ToString();
        }

        [Fact]
        public void RecordRules() {
            Assert.Equal("LOT01CELL", RoundTrip("LOT01CELL"));
            // IDs longer than ten characters come back cut to their first ten.
            Assert.Equal("LOT01CELL1", RoundTrip("LOT01CELL1XYZ"));

            var record = new BinaryTypeStructLormevo();
            record.InitializeBinaryTypeStructLormevo();
            record.SetString("LOT01CELL1");
            // A second SetString replaces the whole text, so nothing of LOT01CELL1 remains after
            // KEEP.
            record.SetString("KEEP");
            // Ten bytes is the wrong size: conversion yields null, and SelfStructFromByte leaves
            // the record unchanged.
            Assert.Null(record.ByteToStCellStruct(new byte[10]));
            record.SelfStructFromByte(new byte[10]);
            Assert.Equal("KEEP", record.ToString());
            var copy = new BinaryTypeStructLormevo();
            copy.SelfStructFromByte(record.StCellStructToByte());
            Assert.True(copy.Equals(record));
        }
    }
}
