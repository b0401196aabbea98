#!/bin/bash
# Sets up what the program finds on a user's machine, from data.json: host names of the servers
# (mapped to 127.0.0.1), a test CA and certificate for the tax bureau site (trusted by the system
# and by Mono), the tax disk's invoices (the web service's, fpxx= in native/taxdisk.ini or $TAXDISK_FILE) and the
# invoicing software (Mono registry key, folder and database). Usage: setup.sh [new|old|VERSION]
# (or KP_VERSION=...); new and old name the versions in data.json.
set -e
S=$(cd "$(dirname "$0")" && pwd)
export STUB_VAR=${STUB_VAR:-$S/var} KP_VERSION=${1:-${KP_VERSION:-new}}
SITE=etax.shandong.chinatax.gov.cn T=$STUB_VAR/tls
mkdir -p "$T"
for h in render.example $SITE; do
  grep -qE "^127\.0\.0\.1[[:space:]]+$h\$" /etc/hosts || echo "127.0.0.1 $h" >>/etc/hosts
done

if [ ! -s "$T/site.crt" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Stub Test CA" -keyout "$T/ca.key" -out "$T/ca.crt" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=$SITE" -keyout "$T/site.key" -out "$T/site.csr" 2>/dev/null
  printf 'subjectAltName=DNS:%s\nextendedKeyUsage=serverAuth\n' $SITE >"$T/ext"
  openssl x509 -req -in "$T/site.csr" -CA "$T/ca.crt" -CAkey "$T/ca.key" -CAcreateserial -days 800 \
    -extfile "$T/ext" -out "$T/site.crt" 2>/dev/null
fi
C=/usr/local/share/ca-certificates/stub-test-ca.crt
if ! cmp -s "$T/ca.crt" $C; then
  cp "$T/ca.crt" $C
  update-ca-certificates >/dev/null 2>&1
  cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null
fi

/usr/bin/python3 - "$S" <<'EOF'
import configparser, json, os, shutil, sqlite3, sys
from xml.sax.saxutils import escape
S, V = sys.argv[1], os.environ['STUB_VAR']
d = json.load(open(S + '/data.json', encoding='utf-8'))
kp = d['kp']

# tax disk: replace (or add) the fpxx= line of [DISK], leave the rest as it is
ini = os.environ.get('TAXDISK_FILE') or S + '/native/taxdisk.ini'
lines = open(ini, encoding='utf-8').read().splitlines()
fpxx = 'fpxx=' + json.dumps(d['web'], ensure_ascii=False, separators=(',', ':'))
i = j = [l.strip().upper() for l in lines].index('[DISK]')
while j + 1 < len(lines) and not lines[j + 1].startswith('['):
    j += 1
    if lines[j].split('=')[0].strip().lower() == 'fpxx':
        lines[j] = fpxx
        break
else:
    lines.insert(i + 1, fpxx)
open(ini, 'w', encoding='utf-8').write('\n'.join(lines) + '\n')
c = configparser.ConfigParser(interpolation=None)
c.read(ini, encoding='utf-8')
disk = c['DISK']  # tax, machine, area

# invoicing software: folder <KPROOT>/<tax>.<machine>/Bin with its database, rebuilt each time
root = V + '/kp'
shutil.rmtree(root, ignore_errors=True)
b = '%s/%s.%s/Bin' % (root, disk['tax'], disk['machine'])
os.makedirs(b)
open(b + '/Alritec.Framework.Startup.exe', 'w').close()
os.symlink('Bin', os.path.dirname(b) + '/bin')
db = sqlite3.connect(b + '/skfpdb.db')
H = 'KPJH,FPZL,FPDM,FPHM,KPRQ,HJJE,HJSE,ZFBZ,GFMC,GFSH,XFMC,XFSH,XFYHZH,XFDZDH,BZ,QDBZ,LZDMHM'.split(',')
M = 'SPMC,GGXH,JLDW,DJ,SL,JE,SLV,SE,FLBM'.split(',')
db.executescript('''create table XXFP(KPJH,FPZL,FPDM,FPHM TEXT,KPRQ TEXT,HJJE,HJSE,ZFBZ BOOLEAN,GFMC,GFSH,XFMC,XFSH,XFYHZH,XFDZDH,BZ,QDBZ BOOLEAN,LZDMHM);
create table XXFP_MX(FPDM TEXT,FPZL,FPHM INTEGER,%s); create table XXFP_XHQD(FPDM TEXT,FPZL,FPHM INTEGER,%s);
create table XTSWXX(QYMC,YHZH,YYDZ,DHHM); create table SYS_CONFIG(NAME,VALUE);''' % (','.join(M), ','.join(M)))
for f in kp['fp']:
    db.execute('insert into XXFP values(%s)' % ','.join('?' * len(H)), [f[c] for c in H])
    for t, n in (('XXFP_MX', 'MX'), ('XXFP_XHQD', 'QD')):
        db.executemany('insert into %s values(?,?,?,%s)' % (t, ','.join('?' * len(M))),
                       [[f['FPDM'], f['FPZL'], int(f['FPHM'])] + [m[c] for c in M] for m in f[n]])
db.execute('insert into XTSWXX values(?,?,?,?)', [kp['qy'][c] for c in ('QYMC', 'YHZH', 'YYDZ', 'DHHM')])
db.execute("insert into SYS_CONFIG values('BMB_BBH',?)", [kp['bmb']])
db.commit()

# its registry key, in Mono's file form (Registry.LocalMachine = <MONO_REGISTRY_PATH>/LocalMachine, keys lower-cased)
ver = kp.get(os.environ['KP_VERSION'], os.environ['KP_VERSION'])
key = os.environ.get('MONO_REGISTRY_PATH', '/etc/mono/registry') + '/LocalMachine/software/microsoft/windows/currentversion/app paths/fwkp.exe'
exe = root + '\\fwkp.exe'
shutil.rmtree(key, ignore_errors=True)
for k, vals in ((key, {'': exe, 'code': disk['tax'], 'machine': disk['machine'], 'orgcode': disk['area'], 'Path': exe,
                       'path': exe, 'Version': ver, 'DataBaseVersion': kp['dbver']}),
                (key + '/kp', {'code': disk['tax'], 'machine': disk['machine'], 'Version': ver})):
    os.makedirs(k)
    open(k + '/values.xml', 'w', encoding='utf-8').write('<values>\n%s</values>\n' % ''.join(
        '<value name="%s" type="string">%s</value>\n' % (n, escape(v)) for n, v in vals.items()))
print('setup: invoicing software %s in %s' % (ver, root))
EOF
