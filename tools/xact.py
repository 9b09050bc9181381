#!/usr/bin/env python3
# Stands in for Microsoft's XACT tool (not to be had): writes silent placeholder XACT files in the layouts MonoGame 3.8.3 reads
# for AudioManager: Aeternum.xgs, Sound Bank.xsb, Sound Effects.xwb, Music Bank.xwb.
# Usage: python3 tools/xact.py OUTDIR
import os, struct, sys

SOUNDS = ("EnemyHit EnemyHit2 EnemyDeath Pickup Timer PlayerDeath BossPhase Graze PlayerFire PowerLevelUp PlayerBomb "
          "MenuUp MenuDown MenuChoose MenuBack MenuError Pause Win").split()
MUSIC = ("TitleScreen Tutorial Stage01 Stage01Boss Stage01Talk Stage02 Stage02Boss Stage02Talk Stage03 Stage03Boss Stage03Talk "
         "Stage04 Stage04Boss Stage04Talk01 EndTheme Sting").split()
CUES = [(n, 0) for n in SOUNDS] + [(n, 1) for n in MUSIC]  # (name, category index: 0 Default, 1 Music)
RATE, SFX_LEN, MUSIC_LEN = 22050, 2205, 22050  # 16-bit mono samples: 0.1 s per sound, 1 s per music cue
ZERO_DB = 0xB4  # XACT volume byte for 0 dB


def names(items):
    return b"".join(s.encode() + b"\0" for s in items)


def fixed(s, n=64):
    return s.encode().ljust(n, b"\0")


def xgs():
    # categories: maxInstances, fadeIn, fadeOut, behavior<<3 (2 = replace oldest), parent, volume, visibility
    cats = [("Default", struct.pack("<BHHBHBB", 0xFF, 0, 0, 0, 0xFFFF, ZERO_DB, 2)),
            ("Music", struct.pack("<BHHBHBB", 1, 0, 0, 2 << 3, 0xFFFF, ZERO_DB, 3))]  # one music cue at a time
    # variables: flags (1 public, 4 cue instance), init, min, max
    vars_ = [("SongLowPass", struct.pack("<Bfff", 1, 0, 0, 100)), ("MenuLowPass", struct.pack("<Bfff", 1, 0, 0, 100)),
             ("Distance", struct.pack("<Bfff", 5, 0, 0, 1e30)), ("OrientationAngle", struct.pack("<Bfff", 5, 0, -180, 180))]
    cat_data = b"".join(d for _, d in cats)
    var_data = b"".join(d for _, d in vars_)
    cat_names, var_names = names(n for n, _ in cats), names(n for n, _ in vars_)
    cats_at = 77
    vars_at = cats_at + len(cat_data)
    cnames_at = vars_at + len(var_data)
    vnames_at = cnames_at + len(cat_names)
    head = struct.pack("<4sHHHIIB7H11I", b"XGSF", 46, 42, 0, 0, 0, 1, len(cats), len(vars_), 0, 0, 0, 0, 0,
                       cats_at, vars_at, 0, 0, 0, 0, cnames_at, vnames_at, 0, 0, 0)
    return head + cat_data + var_data + cat_names + var_names


def xsb():
    cue_names = names(n for n, _ in CUES)
    banks_at = 138
    cnames_at = banks_at + 64
    cues_at = cnames_at + len(cue_names)
    sounds_at = cues_at + 5 * len(CUES)
    cues = b"".join(struct.pack("<BI", 0, sounds_at + 12 * i) for i in range(len(CUES)))
    # simple sound: flags, category, volume, pitch, priority, entry length, track, wave bank index
    sounds = b"".join(struct.pack("<BHBhBHHB", 0, cat, ZERO_DB, 0, 0, 12, i, 0) for i, (_, cat) in enumerate(CUES))
    head = struct.pack("<4sHHHIIBHHHHBHHH10I", b"SDBK", 46, 43, 0, 0, 0, 1, len(CUES), 0, 0, len(CUES), 1, len(CUES),
                       len(cue_names), 0, cues_at, 0, cnames_at, 0, 0, 0, banks_at, 0, 0, sounds_at) + fixed("Sound Bank")
    return head + fixed("Sound Effects") + cue_names + cues + sounds


def xwb(bank, lengths, streaming):
    meta_at, data_at = 52 + 96, 52 + 96 + 24 * len(lengths)
    data_at += -data_at % 2048 if streaming else -data_at % 4
    fmt = 0 | 1 << 2 | RATE << 5 | 2 << 23 | 1 << 31  # PCM, mono, RATE Hz, block align 2, 16-bit
    meta = b"".join(struct.pack("<6I", n << 4, fmt, 0, 2 * n, 0, 0) for n in lengths)  # all share one silent block
    offset = 2 * max(lengths, default=0)
    segs = [(52, 96), (meta_at, len(meta)), (meta_at + len(meta), 0), (meta_at + len(meta), 0), (data_at, offset)]
    head = struct.pack("<4sII", b"WBND", 46, 44) + b"".join(struct.pack("<II", *s) for s in segs)
    bank_data = struct.pack("<II", int(streaming), len(lengths)) + fixed(bank) + struct.pack("<IIII8x", 24, 64, 2048 if streaming else 4, 0)
    return (head + bank_data + meta).ljust(data_at, b"\0") + bytes(offset)


def main(out):
    os.makedirs(out, exist_ok=True)
    files = {"Aeternum.xgs": xgs(), "Sound Bank.xsb": xsb(),
             "Sound Effects.xwb": xwb("Sound Effects", [MUSIC_LEN if c else SFX_LEN for _, c in CUES], False),
             "Music Bank.xwb": xwb("Music Bank", [], True)}  # DesktopGL cannot stream: the music waves sit in Sound Effects
    for name, data in files.items():
        with open(os.path.join(out, name), "wb") as f:
            f.write(data)


if __name__ == "__main__":
    main(sys.argv[1])
