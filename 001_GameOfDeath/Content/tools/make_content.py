#!/usr/bin/env python3
"""Writes CellGame's placeholder content into 001_GameOfDeath/Content as the files MonoGame 3.8
DesktopGL reads: .xnb textures, silent sounds, effects (GLSL from shaders/ packed as MGFX), the sky
sphere and instanced cube models, and the XACT music files. Asset names are read off the game's
source, so every name the code loads gets a file. Usage: python3 make_content.py [--fonts] [--song]
(--fonts needs the dotnet tool dotnet-mgcb 3.8.3 and fonts-dejavu-core; --song needs ffmpeg)."""
import glob, math, os, random, re, struct, subprocess, sys, tempfile, zlib

TOOLS = os.path.dirname(os.path.abspath(__file__))
OUT = os.path.dirname(TOOLS)
REPO = os.path.dirname(os.path.dirname(OUT))
P = struct.pack

def b7(n):
    out = b''
    while n >= 0x80:
        out += bytes([n & 0x7F | 0x80]); n >>= 7
    return out + bytes([n])

def s(t):
    e = t.encode(); return b7(len(e)) + e

def lz4(src):
    """LZ4 block compressor (greedy, 4-byte hash), the xnb compression MonoGame decodes."""
    n, out, table, anchor, i = len(src), bytearray(), {}, 0, 0
    def lengths(v):
        while v >= 255: out.append(255); v -= 255
        out.append(v)
    while i < n - 12:
        key = src[i:i + 4]; c = table.get(key); table[key] = i
        if c is None or i - c > 65535:
            i += 1; continue
        m, lim, step = 4, n - 5 - i, 4096
        while m < lim:
            k = min(step, lim - m)
            if src[c + m:c + m + k] == src[i + m:i + m + k]: m += k; continue
            if step == 1: break
            step = max(1, step // 16)
        lit = src[anchor:i]
        out.append(min(len(lit), 15) << 4 | min(m - 4, 15))
        if len(lit) >= 15: lengths(len(lit) - 15)
        out += lit + P('<H', i - c)
        if m - 4 >= 15: lengths(m - 19)
        i += m; anchor = i
    lit = src[anchor:]
    out.append(min(len(lit), 15) << 4)
    if len(lit) >= 15: lengths(len(lit) - 15)
    return bytes(out + lit)

def xnb(name, readers, body, shared=()):
    """readers: type reader names; body: the primary object (type id included); shared: resources."""
    data = b7(len(readers)) + b''.join(s(r) + P('<i', 0) for r in readers) + b7(len(shared)) + body + b''.join(shared)
    packed, flags = lz4(data), 0x40
    if len(packed) + 4 >= len(data): packed, flags = data, 0
    head = b'XNBd' + bytes([5, flags])
    blob = head + P('<I', len(packed) + 10 + (4 if flags else 0)) + (P('<I', len(data)) if flags else b'') + packed
    path = os.path.join(OUT, *name.replace('\\', '/').split('/')) + '.xnb'
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f: f.write(blob)

R = 'Microsoft.Xna.Framework.Content.'
MG = ', MonoGame.Framework]]'

def source_names(pattern):
    found = set()
    for f in glob.glob(os.path.join(REPO, '00[12]_GameOfDeath', 'src', '**', '*.cs'), recursive=True):
        found.update(re.findall(pattern, open(f, encoding='utf-8', errors='replace').read()))
    return sorted(n.replace('\\\\', '\\').replace('\\', '/') for n in found if not n.endswith('/'))

# ---- Textures: blank framed placeholders for art, tinted noise for the cell data read by GetData
DATA = {'BrownGround': (110, 80, 50), 'RandomGrayscale': None, 'dendrites': (150, 110, 140), 'marrow': (150, 40, 40),
        'membrane_horiz': (170, 130, 100), 'muscle1': (160, 50, 50), 'funnel': (100, 110, 150),
        'L01Membrane': (180, 170, 90), 'bone': (220, 210, 180), 'Tut03Membrane': (190, 120, 130)}
SIZES = [('Textures/Scenes/', 800, 600), ('Textures/Tutorials/', 1280, 960), ('Textures/Levels/', 256, 144),
         ('Textures/logos/Cell Title Only HD', 1024, 256), ('Textures/logos/Cell Emergence Only', 1024, 128),
         ('Textures/logos/', 512, 256), ('Textures/XRay', 512, 1024)]

def texture(name, w, h, rows):
    xnb(name, [R + 'Texture2DReader'], b7(1) + P('<iIIii', 0, w, h, 1, w * h * 4) + b''.join(rows))

def framed(w, h, fill=(64, 64, 64, 255), frame=(128, 128, 128, 255)):
    edge, mid = bytes(frame) * w, bytes(frame) * 2 + bytes(fill) * (w - 4) + bytes(frame) * 2
    return [edge] * 2 + [mid] * (h - 4) + [edge] * 2

def noise(name, w=256, h=256):
    rnd, tint = random.Random(name), DATA[name]
    def px():
        if tint is None: v = rnd.randrange(256); return (v, v, v, 255)
        d = rnd.randrange(-40, 41); return tuple(max(0, min(255, c + d)) for c in tint) + (255,)
    return [b''.join(bytes(px()) for x in range(w)) for y in range(h)]

def textures():
    names = source_names(r'Load<\s*Texture2D\s*>\s*\(\s*@?"([^"]+)"') + source_names(r'LoadTextureData\(\s*@?"([^"]+)"')
    names += ['Textures/Levels/' + n for n in source_names(r'"((?:Tut|Lev)\d\d)"')]
    for n in sorted(set(names)):
        base = n.split('/')[-1]
        if base in DATA: texture(n, 256, 256, noise(base)); continue
        w, h = next((w, h) for p, w, h in SIZES + [('', 256, 256)] if n.startswith(p))
        texture(n, w, h, framed(w, h))
    for n in source_names(r'SESkyBox\([^,]+,\s*@?"([^"]+)"'):  # dim tinted gradient per face
        rnd, size, faces = random.Random(n), 32, b''
        tint = [rnd.randrange(20, 90) for c in range(3)]
        for f in range(6):
            rows = b''.join(bytes([int(c * (0.5 + 0.5 * y / size + 0.1 * (f % 3))) for c in tint] + [255]) * size for y in range(size))
            faces += P('<i', len(rows)) + rows
        xnb(n, [R + 'TextureCubeReader'], b7(1) + P('<iii', 0, size, 1) + faces)

# ---- Sounds: short silent 16-bit mono PCM, one per name the code loads or plays
def silence(ms=100, rate=22050):
    return b'\0\0' * (rate * ms // 1000)

def sounds():
    names = source_names(r'(?:LoadSound\w*|UnloadSound|Play\w*|PreloadComputerLine|PlayTransitionDialogue)\(\s*@?"([^"]+)"')
    names += source_names(r'"(Voice/[^"]+)"')
    fmt = P('<HHIIHHH', 1, 1, 22050, 44100, 2, 16, 0)
    for n in sorted(set(names)):
        pcm = silence()
        xnb('Audio/' + n, [R + 'SoundEffectReader'], b7(1) + P('<i', len(fmt)) + fmt + P('<i', len(pcm)) + pcm + P('<iii', 0, len(pcm), 100))

def song():
    """Song 'Audio/Songs/SampleArtist' (TwoLevel02): a silent Ogg Vorbis file beside its .xnb."""
    ogg = os.path.join(OUT, 'Audio', 'Songs', 'SampleArtist.ogg')
    subprocess.run(['ffmpeg', '-y', '-loglevel', 'error', '-f', 'lavfi', '-i', 'anullsrc=r=44100:cl=stereo', '-t', '1',
                    '-c:a', 'libvorbis', '-fflags', '+bitexact', ogg], check=True)
    xnb('Audio/Songs/SampleArtist', [R + 'SongReader', R + 'Int32Reader'], b7(1) + s('SampleArtist.ogg') + b7(2) + P('<i', 1000))

# ---- Effects: GLSL packed in MonoGame's MGFX format (version 10, OpenGL profile 0)
MATRIX, VEC4, VEC3, FLOAT = (2, 3, 4, 4), (1, 3, 1, 4), (1, 3, 1, 3), (0, 3, 1, 1)
TEXCUBE = (3, 9, 0, 0)

def mgfx(name, params, vs_attrs, vs_cb, ps_cb, ps_samplers=(), cull_none=False, technique='Technique1'):
    """params: [(name, (class, type, rows, cols))]; *_cb: (uniform name, [param index]) packed 16 bytes per row."""
    cbs, shader_cbs = [], []
    for cb in (vs_cb, ps_cb):
        if not cb: shader_cbs.append(b'\0'); continue
        off, entries = 0, b''
        for i in cb[1]:
            entries += P('<iH', i, off); off += 16 * (params[i][1][3] if params[i][1][0] == 2 else params[i][1][2])
        cbs.append(s(cb[0]) + P('<hi', off, len(cb[1])) + entries)
        shader_cbs.append(bytes([1, len(cbs) - 1]))
    src = [open(os.path.join(TOOLS, 'shaders', name + ext), 'rb').read() for ext in ('.vert', '.frag')]
    body = P('<i', len(cbs)) + b''.join(cbs) + P('<i', 2)
    body += b'\1' + P('<i', len(src[0])) + src[0] + b'\0' + shader_cbs[0]
    body += bytes([len(vs_attrs)]) + b''.join(s(a) + bytes([u, i]) + P('<h', 0) for a, u, i in vs_attrs)
    body += b'\0' + P('<i', len(src[1])) + src[1] + bytes([len(ps_samplers)])
    body += b''.join(bytes([t, 0, 0, 0]) + s(n) + bytes([p]) for t, n, p in ps_samplers) + shader_cbs[1] + b'\0'
    body += P('<i', len(params))
    for pname, (cls, typ, rows, cols) in params:
        body += bytes([cls, typ]) + s(pname) + s('') + P('<i', 0) + bytes([rows, cols]) + P('<ii', 0, 0)
        if typ == 3: body += P('<%df' % (rows * cols), *([0.0] * (rows * cols)))
    raster = b'\1' + bytes([0]) + P('<f', 0) + bytes([0, 0, 0]) + P('<f', 0) if cull_none else b'\0'
    body += P('<i', 1) + s(technique) + P('<ii', 0, 1) + s('Pass1') + P('<iii', 0, 0, 1) + b'\0\0' + raster + b'MGFX'
    key = zlib.crc32(body) - (1 << 31)
    code = b'MGFX' + bytes([10, 0]) + P('<i', key) + body
    return P('<i', len(code)) + code

def effects():
    xnb('SkySphere', [R + 'EffectReader'], b7(1) + mgfx('SkySphere', [('ViewMatrix', MATRIX), ('ProjectionMatrix', MATRIX),
        ('SkyboxTexture', TEXCUBE)], [('vs_v0', 0, 0)], ('vs_uniforms_vec4', [0, 1]), None, [(1, 'ps_s0', 2)], cull_none=True))
    xnb('Effects/Circle', [R + 'EffectReader'], b7(1) + mgfx('Circle', [('Thickness', FLOAT), ('BaseColor', VEC4)],
        [('vs_v0', 0, 0), ('vs_v1', 2, 0)], None, ('ps_uniforms_vec4', [0, 1])))

# ---- Models
def vertex_buffer(elements, stride, verts):
    """VertexBufferReader data: declaration (stride, elements: offset, format, usage, index) then vertices."""
    decl = P('<ii', stride, len(elements)) + b''.join(P('<iiii', *e) for e in elements)
    data = b''.join(P('<%df' % len(v), *v) for v in verts)
    return decl + P('<I', len(verts)) + data

def index_buffer(idx):
    return b'\1' + P('<i', 2 * len(idx)) + P('<%dH' % len(idx), *idx)

def sphere(radius=100.0, rings=16, segs=32):
    verts = [(radius * math.sin(math.pi * r / rings) * math.cos(2 * math.pi * g / segs), radius * math.cos(math.pi * r / rings),
              radius * math.sin(math.pi * r / rings) * math.sin(2 * math.pi * g / segs)) for r in range(rings + 1) for g in range(segs + 1)]
    idx = []
    for r in range(rings):
        for g in range(segs):
            a, b = r * (segs + 1) + g, (r + 1) * (segs + 1) + g
            idx += [a, a + 1, b, b, a + 1, b + 1]
    readers = [R + 'ModelReader', R + 'StringReader', R + 'VertexBufferReader', R + 'VertexDeclarationReader', R + 'IndexBufferReader']
    ident = P('<16f', 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)
    body = b7(1) + P('<I', 1) + b7(2) + s('Root') + ident + b'\0' + P('<I', 0)
    body += P('<i', 1) + b7(2) + s('Sphere') + b'\1' + P('<4f', 0, 0, 0, radius) + b'\0' + P('<i', 1)
    body += P('<iiii', 0, len(verts), 0, len(idx) // 3) + b'\0' + b7(1) + b7(2) + b7(0) + b'\1' + b'\0'
    shared = [b7(3) + vertex_buffer([(0, 2, 0, 0)], 12, verts), b7(5) + index_buffer(idx)]
    xnb('SphereHighPoly', readers, body, shared)

def cube():
    """SEInstancedModelReader data: one part of 24 vertices (Position, Normal), 36 indices, shared effect."""
    verts, idx = [], []
    for axis in range(3):
        for sign in (-1, 1):
            n = [0, 0, 0]; n[axis] = sign
            u, v = [0, 0, 0], [0, 0, 0]; u[(axis + 1) % 3] = 1; v[(axis + 2) % 3] = 1
            base = len(verts)
            for a, b in ((-1, -1), (1, -1), (1, 1), (-1, 1)):
                verts.append(tuple(0.5 * (n[k] + a * u[k] + b * v[k]) for k in range(3)) + tuple(n))
            quad = [0, 2, 1, 0, 3, 2] if sign > 0 else [0, 1, 2, 0, 2, 3]
            idx += [base + q for q in quad]
    elements = [(0, 2, 0, 0), (12, 2, 3, 0)]
    readers = ['SimpleEngine.SEInstancedModelReader, SimpleEngine', R + 'ArrayReader`1[[Microsoft.Xna.Framework.Graphics.VertexElement' + MG,
               R + 'ReflectiveReader`1[[Microsoft.Xna.Framework.Graphics.VertexElement' + MG, R + 'Int32Reader',
               R + 'EnumReader`1[[Microsoft.Xna.Framework.Graphics.VertexElementFormat' + MG,
               R + 'EnumReader`1[[Microsoft.Xna.Framework.Graphics.VertexElementUsage' + MG,
               R + 'VertexBufferReader', R + 'VertexDeclarationReader', R + 'IndexBufferReader', R + 'EffectReader']
    body = b7(1) + P('<iiii', 1, len(idx), len(verts), 24) + b7(2) + P('<I', len(elements)) + b''.join(P('<iiii', *e) for e in elements)
    body += b7(7) + vertex_buffer(elements, 24, verts) + b7(9) + index_buffer(idx) + b7(1)
    effect = mgfx('Instanced', [('ViewProjection', MATRIX), ('AmbientLight', VEC4), ('WhiteLight', VEC4), ('LightDirection', VEC3),
                  ('LightDirection2', VEC3)], [('vs_v0', 0, 0), ('vs_v1', 3, 0), ('vs_v2', 2, 0)], ('vs_uniforms_vec4', [0, 1, 2, 3, 4]),
                  None, technique='HardwareInstancing')
    xnb('Models/InstancedCube', readers, body, [b7(10) + effect])

# ---- XACT music: engine settings (.xgs), sound bank (.xsb) with the looping cue "MusicA", wave bank (.xwb)
GLOBALS = ['TitleVolume', 'MusicL1Volume', 'MusicL2Volume', 'MusicL3Volume', 'MusicL4Volume', 'MusicL5Volume', 'MusicL6Volume',
           'MusicL7Volume', 'PulseLoopVolume', 'FailureLoopVolume', 'MoodTrackVolume', 'MusicCS1Volume']
SONGS = os.path.join(OUT, 'Audio', 'Songs')

def xact():
    os.makedirs(SONGS, exist_ok=True)
    cats = ['Global', 'Default', 'Music']
    vars_ = [(v, 0x01, 0.0, 0.0, 100.0) for v in GLOBALS] + [('Distance', 0x05, 0.0, 0.0, 1e9), ('OrientationAngle', 0x05, 0.0, 0.0, 180.0)]
    cat_data = b''.join(bytes([0xFF]) + P('<HHBHBB', 0, 0, 0, 0, 0xB4, 3 if c == 'Music' else 2) for c in cats)
    var_data = b''.join(bytes([f]) + P('<fff', i, lo, hi) for n, f, i, lo, hi in vars_)
    cat_names = b''.join(c.encode() + b'\0' for c in cats); var_names = b''.join(v[0].encode() + b'\0' for v in vars_)
    o = 77
    offs = [o, o + len(cat_data), o + len(cat_data) + len(var_data), o + len(cat_data) + len(var_data) + len(cat_names)]
    head = b'XGSF' + P('<HHHIIB', 46, 42, 0, 0, 0, 3) + P('<HHHHHHH', len(cats), len(vars_), 0, 0, 0, 0, 0)
    head += P('<11I', offs[0], offs[1], 0, 0, 0, 0, offs[2], offs[3], 0, 0, 0)
    open(os.path.join(SONGS, 'MusicMainPC.xgs'), 'wb').write(head + cat_data + var_data + cat_names + var_names)

    bank = 'Song Tracks PC'
    name_table, cue_names = bank.encode().ljust(64, b'\0'), b'MusicA\0'
    o = 138; cues = o + 64 + len(cue_names); sound = cues + 5; clip_events = sound + 10 + 9
    sound_data = bytes([1]) + P('<HBhBHB', 2, 0xB4, 0, 0, 0, 1) + bytes([0xB4]) + P('<II', clip_events, 0)
    events = bytes([1]) + P('<IHBBHBBHH', 1, 0, 0, 0, 0, 0, 255, 0, 0)
    head = b'SDBK' + P('<HHHIIB', 46, 43, 0, 0, 0, 3) + P('<HHHHBHHH', 1, 0, 0, 1, 1, 1, len(cue_names), 0)
    head += P('<10I', cues, 0, o + 64, 0, 0, 0, o, 0, 0, sound) + bank.encode().ljust(64, b'\0')
    open(os.path.join(SONGS, 'Song Tracks PC.xsb'), 'wb').write(head + name_table + cue_names + P('<BI', 0, sound) + sound_data + events)

    pcm = silence(1000)
    fmt = 0 | 1 << 2 | 22050 << 5 | 2 << 23 | 1 << 31
    data_at = 2048
    segs = [(52, 96), (148, 24), (0, 0), (0, 0), (data_at, len(pcm))]
    head = b'WBND' + P('<ii', 46, 44) + b''.join(P('<ii', *g) for g in segs)
    bankdata = P('<ii', 0, 1) + bank.encode().ljust(64, b'\0') + P('<iiiiQ', 24, 64, 4, 0, 0)
    meta = P('<iiiiii', 0, fmt - (1 << 32), 0, len(pcm), 0, len(pcm) // 2)
    blob = (head + bankdata + meta).ljust(data_at, b'\0') + pcm
    open(os.path.join(SONGS, 'Song Tracks PC.xwb'), 'wb').write(blob)

# ---- Fonts: SpriteFonts from DejaVu Sans, built by mgcb
FONTS = {'UIFontSmall': (18, 'Regular'), 'UISmallTitle': (28, 'Bold'), 'HUDFont': (16, 'Bold'), 'SymbolFont': (24, 'Regular'),
         'Font': (14, 'Regular'), 'uiFont': (24, 'Regular')}

def fonts():
    tmp = tempfile.mkdtemp()
    lines = ['/outputDir:' + OUT, '/intermediateDir:' + os.path.join(tmp, 'obj'), '/platform:DesktopGL', '/compress:True',
             '/importer:FontDescriptionImporter', '/processor:FontDescriptionProcessor', '/processorParam:TextureFormat=Color']
    for name, (size, style) in FONTS.items():
        with open(os.path.join(tmp, name + '.spritefont'), 'w') as f:
            f.write('<?xml version="1.0" encoding="utf-8"?>\n<XnaContent xmlns:Graphics="Microsoft.Xna.Framework.Content.Pipeline.Graphics">'
                    '<Asset Type="Graphics:FontDescription"><FontName>DejaVu Sans</FontName><Size>%d</Size><Spacing>0</Spacing>'
                    '<UseKerning>true</UseKerning><Style>%s</Style><DefaultCharacter>*</DefaultCharacter><CharacterRegions>'
                    '<CharacterRegion><Start>&#32;</Start><End>&#126;</End></CharacterRegion>'
                    '<CharacterRegion><Start>&#160;</Start><End>&#255;</End></CharacterRegion>'
                    '</CharacterRegions></Asset></XnaContent>\n' % (size, style))
        lines.append('/build:%s.spritefont' % name)
    open(os.path.join(tmp, 'Fonts.mgcb'), 'w').write('\n'.join(lines) + '\n')
    subprocess.run(['mgcb', '/@:Fonts.mgcb'], cwd=tmp, check=True)

if __name__ == '__main__':
    textures(); sounds(); effects(); sphere(); cube(); xact()
    if '--song' in sys.argv: song()
    if '--fonts' in sys.argv: fonts()
