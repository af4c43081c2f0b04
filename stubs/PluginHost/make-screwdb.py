# Writes SampleModel/screwdb.db: the bolt catalogue in the binary layout that 001_BIMReview/src/ScrewItem.cs reads
# (int32 unused, int32 item count, int32 record size 88, one byte; then each 88-byte record and one separator byte).
import os
import struct

SIZE = 88
# name, standard, diameter, length, type byte (1 XOX bolt, 101 nut, 201 washer), weight, five values read from the record's end
ITEMS = [
    ("M20x70 8.8XOX", "8.8XOX", 20, 70, 1, 0.25, (13, 46, 0, 30, 34.6)),   # top thick, thread length, washer tol, span, top diameter
    ("NUT M20", "8.8XOX", 20, 16, 101, 0.062, (16, 16, 20, 30, 34.6)),     # calc thick, real thick, inner diameter, span, top diameter
    ("WASHER M20", "8.8XOX", 20, 3, 201, 0.017, (3, 3, 22, 37, 0)),         # calc thick, real thick, inner diameter, outer diameter
]

def record(name, standard, diameter, length, kind, weight, tail):
    r = bytearray(SIZE)
    r[0:len(name)] = name.encode("ascii")
    struct.pack_into("<ff", r, 32, diameter, length)
    r[40:40 + len(standard)] = standard.encode("ascii")
    r[SIZE - 36] = kind
    struct.pack_into("<f", r, SIZE - 28, weight)
    struct.pack_into("<5f", r, SIZE - 24, *tail)
    return bytes(r) + b"\0"

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "SampleModel", "screwdb.db"), "wb") as f:
    f.write(struct.pack("<iii", 1, len(ITEMS), SIZE) + b"\0")
    for item in ITEMS:
        f.write(record(*item))
