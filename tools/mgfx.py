#!/usr/bin/env python3
"""Packs GLSL effects into MonoGame's MGFX v10 (OpenGL) format; stands in for MonoGame's effect compiler (mgfxc),
which cannot run on Linux without Wine.  Usage: mgfx.py [--xnb] OUTDIR NAME.glsl...  -> OUTDIR/NAME.mgfx (or NAME.xnb)

Source: a vertex shader, a line '// ===== pixel shader =====', a pixel shader (GLSL 1.10); a line `#include "F"` stands for
the file F beside the source (a vertex shader shared by several effects).  Effect parameters are the
uniforms declared one per line as `uniform float|vec2|vec4|mat4 Name;` or `uniform vec4|float Name[N];`; they are
packed into vs_uniforms_vec4 / ps_uniforms_vec4 (one vec4 register per float, vector or array element, four per
matrix; a mat4 register k holds column k of the XNA matrix, so `v * M` is XNA's mul(v, M)).  A pixel shader's
`uniform sampler2D sN;` reads texture slot N.  s0 is left out of the sampler list (GL's default unit is 0) because
EffectPass.Apply sets GraphicsDevice.Textures[slot] of each listed sampler to its (never set) texture parameter, while
this engine binds its textures before Apply, as under XNA; s1.. must be listed, so their textures must be bound after Apply.
Attributes are named a_position0, a_color0, a_texcoord0, ... (usage + index)."""
import os, re, struct, sys, zlib

USAGE = {'position': 0, 'color': 1, 'texcoord': 2, 'normal': 3}
KIND = {'float': (0, 1), 'vec2': (1, 2), 'vec4': (1, 4), 'mat4': (2, 4)}  # class, columns (rows = 4 for mat4 else 1)
i32, u16, i16 = (lambda v: struct.pack('<i', v)), (lambda v: struct.pack('<H', v)), (lambda v: struct.pack('<h', v))

def s(text):
    b, n, out = text.encode(), len(text.encode()), b''
    while n >= 0x80: out, n = out + bytes([n & 0x7F | 0x80]), n >> 7
    return out + bytes([n]) + b

def param(cls, typ, name, rows, cols, count=0):
    head = bytes([cls, typ]) + s(name) + s('') + i32(0) + bytes([rows, cols])
    if count: return head + i32(count) + param(cls, typ, '', rows, cols) * count + i32(0)
    return head + i32(0) + i32(0) + (b'\0' * 4 * rows * cols if typ == 3 else b'')

def pack(src):
    stages, params, cbufs, shaders = re.split(r'^// =+ pixel shader =+$', src, flags=re.M), {}, [], []
    for vs, code in zip((True, False), (re.sub(r'^\s*//.*\n', '', st, flags=re.M).lstrip() for st in stages)):
        prefix, reg, entries = 'vs' if vs else 'ps', 0, []
        arr = prefix + '_uniforms_vec4'
        for m in list(re.finditer(r'^uniform (float|vec2|vec4|mat4) (\w+)(?:\[(\d+)\])?;\n', code, re.M)):
            kind, name, count = m.group(1), m.group(2), int(m.group(3) or 0)
            if name == 'posFixup': continue  # set by MonoGame itself
            cls, cols = KIND[kind]
            rows = 4 if kind == 'mat4' else 1
            params.setdefault(name, param(cls, 3, name, rows, cols, count))
            entries.append((list(params).index(name), reg * 16))
            sw = {'float': '.x', 'vec2': '.xy', 'vec4': ''}.get(kind)
            if count: rep, pat = lambda m2: '%s[%d+(%s)]%s' % (arr, reg, m2.group(1), sw), r'\b%s\[([^\]]+)\]' % name
            elif kind == 'mat4': rep, pat = 'mat4(%s)' % ','.join('%s[%d]' % (arr, reg + k) for k in range(4)), r'\b%s\b' % name
            else: rep, pat = '%s[%d]%s' % (arr, reg, sw), r'\b%s\b' % name
            code = code.replace(m.group(0), '')
            code = re.sub(pat, rep, code)
            reg += max(count, 1) * rows
        if reg:
            code = re.sub(r'^(#version.*\n)?', lambda m2: (m2.group(0) or '') + 'uniform vec4 %s[%d];\n' % (arr, reg), code, count=1)
            cbufs.append(s(arr) + i16(reg * 16) + i32(len(entries)) + b''.join(i32(p) + u16(o) for p, o in entries))
        samplers = [] if vs else re.findall(r'^uniform sampler2D (s([1-9]\d*));', code, re.M)
        for name, n in samplers: params.setdefault(name, param(3, 7, name, 0, 0))
        attrs = re.findall(r'^attribute \w+ (a_([a-z]+)(\d));', code, re.M)
        body = code.encode('ascii')
        shaders.append(bytes([vs]) + i32(len(body)) + body + bytes([len(samplers)])
                       + b''.join(bytes([0, int(n), int(n), 0]) + s(name) + bytes([list(params).index(name)]) for name, n in samplers)
                       + (bytes([1, len(cbufs) - 1]) if reg else b'\0') + bytes([len(attrs)])
                       + b''.join(s(a) + bytes([USAGE[u], int(i)]) + i16(0) for a, u, i in attrs))
    body = (i32(len(cbufs)) + b''.join(cbufs) + i32(2) + b''.join(shaders) + i32(len(params)) + b''.join(params.values())
            + i32(1) + s('Main') + i32(0) + i32(1) + s('P0') + i32(0) + i32(0) + i32(1) + b'\0\0\0')
    return b'MGFX' + bytes([10, 0]) + struct.pack('<I', zlib.crc32(body)) + body + b'MGFX'

def xnb(mgfx):
    body = b'\x01' + s('Microsoft.Xna.Framework.Content.EffectReader') + i32(0) + b'\x00\x01' + i32(len(mgfx)) + mgfx
    return b'XNBd\x05\x00' + struct.pack('<I', len(body) + 10) + body

if __name__ == '__main__':
    args = sys.argv[1:]
    as_xnb = args[0] == '--xnb'
    out, files = args[as_xnb], args[as_xnb + 1:]
    os.makedirs(out, exist_ok=True)
    for f in files:
        data = pack(re.sub(r'^#include "(.+)"\n', lambda m: open(os.path.join(os.path.dirname(f), m.group(1))).read(), open(f).read(), flags=re.M))
        name = os.path.join(out, os.path.basename(f).rsplit('.', 1)[0] + ('.xnb' if as_xnb else '.mgfx'))
        with open(name, 'wb') as o: o.write(xnb(data) if as_xnb else data)
