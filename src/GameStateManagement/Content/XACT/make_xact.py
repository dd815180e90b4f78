#!/usr/bin/env python3
"""Writes the placeholder XACT project files next to this script: Dance.xgs (engine settings: category
"Default", public global variable "Pitch" with a curve to the sound pitch), All.xsb (cue "MenuMove" and
the song cues Song1..Song4) and the wave banks Music.xwb and SoundEffects.xwb (16-bit mono PCM silence).
Layouts are the XACT 3 ones that MonoGame's AudioEngine, SoundBank and WaveBank read."""
import os, struct

HERE = os.path.dirname(os.path.abspath(__file__))
SONGS = ["Song1", "Song2", "Song3", "Song4"]
RATE = 8000
VOL0DB = 0xB4  # XACT's volume byte for 0 dB


def xgs():
    cats, vars_ = [b"Default"], [b"Pitch"]
    cat = struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0, VOL0DB, 0x02)  # no instance limit, public
    var = struct.pack("<Bfff", 0x01, 1.0, 0.0, 4.0)  # public global, 1.0 in 0..4
    # Pitch 0.5 .. 2 maps to -1 .. +1 octave (the curve value is in thousandths of the pitch).
    pts = [(0.5, -1000.0), (1.0, 0.0), (2.0, 1000.0)]
    rpc = struct.pack("<HBH", 0, len(pts), 1) + b"".join(struct.pack("<ffB", p, v, 0) for p, v in pts)
    hdr = 77
    o_cats, o_vars = hdr, hdr + len(cat)
    o_rpc = o_vars + len(var)
    o_catn = o_rpc + len(rpc)
    catn = b"".join(n + b"\0" for n in cats)
    o_varn = o_catn + len(catn)
    varn = b"".join(n + b"\0" for n in vars_)
    head = b"XGSF" + struct.pack("<HHHIIB", 0x2D, 42, 0, 0, 0, 1)
    head += struct.pack("<HHHHHHH", len(cats), len(vars_), 0, 0, 1, 0, 0)
    head += struct.pack("<11I", o_cats, o_vars, 0, 0, 0, 0, o_catn, o_varn, o_rpc, 0, 0)
    assert len(head) == hdr
    return head + cat + var + rpc + catn + varn, o_rpc


def xsb(rpc_offset):
    # (cue name, wave bank index, track, uses the Pitch curve)
    cues = [(b"MenuMove", 1, 0, False)] + [(s.encode(), 0, 0, True) for s in SONGS]
    banks = [b"Music", b"SoundEffects"]
    hdr = 74
    o_banks = hdr
    o_names = o_banks + 64 * len(banks)
    names = b"\0".join(c[0] for c in cues) + b"\0"
    o_cues = o_names + len(names)
    o_sounds = o_cues + 5 * len(cues)
    sounds, cuetab = b"", b""
    for name, bank, track, pitch in cues:
        cuetab += struct.pack("<BI", 0x04, o_sounds + len(sounds))
        flags = 0x02 if pitch else 0x00
        snd = struct.pack("<BHBhBHHB", flags, 0, VOL0DB, 0, 0, 0, track, bank)
        if pitch:
            snd += struct.pack("<HBI", 7, 1, rpc_offset)
        sounds += snd
    head = b"SDBK" + struct.pack("<HHHIIB", 0x2E, 43, 0, 0, 0, 1)
    head += struct.pack("<HHHHBHHH", len(cues), 0, 0, len(cues), len(banks), len(cues), len(names), 0)
    head += struct.pack("<10I", o_cues, 0, o_names, 0, 0, 0, o_banks, 0, 0, o_sounds)
    assert len(head) == hdr
    return head + b"".join(b.ljust(64, b"\0") for b in banks) + names + cuetab + sounds


def xwb(bank_name, seconds):
    data = bytes(2 * int(RATE * seconds))  # 16-bit mono silence
    fmt = 0 | (1 << 2) | (RATE << 5) | (2 << 23) | (1 << 31)  # PCM, 1 channel, rate, block 2, 16 bit
    o_bank, o_meta, o_play = 52, 52 + 96, 2048
    bank = struct.pack("<II", 0, 1) + bank_name.ljust(64, b"\0") + struct.pack("<IIIIQ", 24, 64, 2048, 0, 0)
    meta = struct.pack("<IIIIII", (len(data) // 2) << 4, fmt, 0, len(data), 0, 0)
    segs = [(o_bank, len(bank)), (o_meta, len(meta)), (0, 0), (0, 0), (o_play, len(data))]
    head = b"WBND" + struct.pack("<II", 46, 44) + b"".join(struct.pack("<II", *s) for s in segs)
    return (head + bank + meta).ljust(o_play, b"\0") + data


def main():
    engine, rpc_offset = xgs()
    files = {"Dance.xgs": engine, "All.xsb": xsb(rpc_offset),
             "Music.xwb": xwb(b"Music", 30.0), "SoundEffects.xwb": xwb(b"SoundEffects", 0.05)}
    for name, data in files.items():
        with open(os.path.join(HERE, name), "wb") as f:
            f.write(data)


if __name__ == "__main__":
    main()
