#!/usr/bin/env python3
# Writes the placeholder dance moves as .xnb files that CustomAvatarAnimationDataReader (stubs/)
# reads: per frame one keyframe for each of the 71 bones, bone 0 the root. Run from this folder.
import math, struct

BONES = 71
READER = "CustomAvatarAnimation.CustomAvatarAnimationDataReader, Stubs"

def s7(text):
    data = text.encode("utf-8")
    assert len(data) < 128
    return bytes([len(data)]) + data

def rotation(axis, a):
    c, s = math.cos(a), math.sin(a)
    m = [[1, 0, 0], [0, 1, 0], [0, 0, 1]]
    i, j = [(1, 2), (0, 2), (0, 1)][axis]
    m[i][i], m[i][j], m[j][i], m[j][j] = c, s, -s, c
    return m

def matrix(r, t):
    return [*r[0], 0, *r[1], 0, *r[2], 0, *t, 1]

def write(name, frames, frame_seconds, bounce, swing, phase):
    ticks = int(frame_seconds * 10_000_000)
    body = s7(name) + struct.pack("<qi", frames * ticks, frames * BONES)
    for f in range(frames):
        a = 2 * math.pi * f / frames + phase
        for b in range(BONES):
            if b == 0:
                m = matrix(rotation(1, 0.2 * swing * math.sin(a)), (0, bounce * abs(math.sin(a)), 0))
            else:
                m = matrix(rotation(b % 3, swing * math.sin(a + b) * (b % 4) / 4), (0, 0, 0))
            body += struct.pack("<iq16f", b, f * ticks, *m)
    head = bytes([1]) + s7(READER) + struct.pack("<i", 0) + bytes([0, 1])
    with open(name + ".xnb", "wb") as out:
        out.write(b"XNBd" + bytes([5, 0]) + struct.pack("<i", 10 + len(head) + len(body)) + head + body)

write("Bounce", 8, 0.25, 0.08, 0.3, 0)
write("Sway", 8, 0.3, 0.02, 0.6, 0)
write("Robot0", 4, 0.25, 0.0, 0.8, 0)
write("Robot1", 4, 0.25, 0.0, 0.8, math.pi)
write("Shuffle", 6, 0.2, 0.05, 0.5, 1)
