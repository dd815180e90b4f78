#!/usr/bin/env python3
# Writes the placeholder scene models as .xnb files that MonoGame's ModelReader reads (MGCB's
# Assimp importers can't run on Debian 12: its libassimp needs glibc 2.38). Each scene gets a
# camera model (bones "Camera" and "Camera_Interest", no mesh), a floor and a Skybox cube, with
# BasicEffect materials. Run from this folder.
import os, struct

READERS = ["Model", "String", "VertexDeclaration", "VertexBuffer", "IndexBuffer", "BasicEffect"]

def s7(text):
    data = text.encode("utf-8")
    return bytes([len(data)]) + data

def name(text):
    return bytes([2]) + s7(text)

def translation(x, y, z):
    return struct.pack("<16f", 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1)

def write(path, bones, meshes=()):
    # bones: [(name, (x, y, z))], bone 0 is the root and the parent of the others;
    # meshes: [(quads, diffuse, emissive)], each quad four corners and a normal
    body = bytes([1]) + struct.pack("<I", len(bones))
    for n, t in bones:
        body += name(n) + translation(*t)
    body += bytes([0]) + struct.pack("<I", len(bones) - 1) + bytes(range(2, len(bones) + 1))
    for _ in bones[1:]:
        body += bytes([1]) + struct.pack("<I", 0)
    body += struct.pack("<i", len(meshes))
    shared = b""
    for m, (quads, diffuse, emissive) in enumerate(meshes):
        verts, index = b"", []
        for corners, normal in quads:
            a, b, c = corners[0], corners[1], corners[2]
            u = [b[i] - a[i] for i in range(3)]
            v = [c[i] - a[i] for i in range(3)]
            cross = [u[1] * v[2] - u[2] * v[1], u[2] * v[0] - u[0] * v[2], u[0] * v[1] - u[1] * v[0]]
            # MonoGame culls counter-clockwise faces: the front of a face winds clockwise
            flip = sum(cross[i] * normal[i] for i in range(3)) > 0
            base = len(index) // 6 * 4
            for p in corners:
                verts += struct.pack("<6f", *p, *normal)
            tri = [0, 2, 1, 0, 3, 2] if flip else [0, 1, 2, 0, 2, 3]
            index += [base + i for i in tri]
        radius = max(sum(x * x for x in p) ** 0.5 for q in quads for p in q[0])
        body += name("Mesh%d" % m) + bytes([1]) + struct.pack("<4f", 0, 0, 0, radius) + bytes([0])
        body += struct.pack("<i4i", 1, 0, len(quads) * 4, 0, len(quads) * 2) + bytes([0, 3 * m + 1, 3 * m + 2, 3 * m + 3])
        shared += (bytes([4]) + struct.pack("<ii", 24, 2) + struct.pack("<4i", 0, 2, 0, 0) + struct.pack("<4i", 12, 2, 3, 0)
                   + struct.pack("<I", len(quads) * 4) + verts
                   + bytes([5, 1]) + struct.pack("<i", len(index) * 2) + struct.pack("<%dH" % len(index), *index)
                   + bytes([6, 0]) + struct.pack("<3f3f3f2f?", *diffuse, *emissive, 0, 0, 0, 1, 1, False))
    body += bytes([1, 0]) + shared
    head = bytes([len(READERS)])
    for r in READERS:
        head += s7("Microsoft.Xna.Framework.Content.%sReader, MonoGame.Framework" % r) + struct.pack("<i", 0)
    head += bytes([3 * len(meshes)])
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as out:
        out.write(b"XNBd" + bytes([5, 0]) + struct.pack("<i", 10 + len(head) + len(body)) + head + body)

def floor(size, tile, odd):
    quads = []
    for i in range(-size, size, tile):
        for j in range(-size, size, tile):
            if (i + j) // tile % 2 == odd:
                quads.append(([(i, 0, j), (i, 0, j + tile), (i + tile, 0, j + tile), (i + tile, 0, j)], (0, 1, 0)))
    return quads

def sky(s):
    quads = []
    for axis in range(3):
        for sign in (-1, 1):
            corners = []
            for a, b in ((-1, -1), (-1, 1), (1, 1), (1, -1)):
                p = [0, 0, 0]
                p[axis], p[(axis + 1) % 3], p[(axis + 2) % 3] = sign * s, a * s, b * s
                corners.append(tuple(p))
            normal = [0, 0, 0]
            normal[axis] = -sign
            quads.append((corners, tuple(normal)))
    return quads

for scene, camera, ground, sky_colour in (
        ("DanceFloor", (0, 19, -48), (0.6, 0.5, 0.8), (0.08, 0.02, 0.15)),
        ("Street", (30, 12, -40), (0.45, 0.45, 0.45), (0.35, 0.25, 0.2)),
        ("OutDoors", (-35, 25, -35), (0.3, 0.6, 0.25), (0.45, 0.65, 0.95))):
    write(scene + "/Camera.xnb", [("Root", (0, 0, 0)), ("Camera", camera), ("Camera_Interest", (0, 5, 0))])
    dark = tuple(x * 0.6 for x in ground)
    write(scene + "/Floor.xnb", [("Root", (0, 0, 0))], [(floor(200, 20, 0), ground, (0, 0, 0)), (floor(200, 20, 1), dark, (0, 0, 0))])
    write(scene + "/Skybox.xnb", [("Root", (0, 0, 0))], [(sky(1000), (0, 0, 0), sky_colour)])
