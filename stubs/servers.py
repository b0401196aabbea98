#!/usr/bin/python3
# Stand-in for the servers the program talks to: the invoice collection server (127.0.0.1:8088/fpcj),
# the authorization and invoice web service (render.example:6086) and the tax bureau web site
# (HTTPS, port 443). Every answer is built from data.json, the tax disk's file (native/taxdisk.ini,
# or $TAXDISK_FILE as for the tax disk stand-in) and what was posted.
import base64, configparser, json, os, secrets, ssl, sys, threading
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from Cryptodome.Cipher import DES
from Cryptodome.Util.Padding import unpad

D = os.path.dirname(os.path.abspath(__file__))
VAR = os.environ.get('STUB_VAR') or os.path.join(D, 'var')
LOCK, PEND, SESS = threading.Lock(), {}, set()


def data():
    with open(os.path.join(D, 'data.json'), encoding='utf-8') as f:
        return json.load(f)


def disk():
    c = configparser.ConfigParser(interpolation=None)
    c.read(os.environ.get('TAXDISK_FILE') or os.path.join(D, 'native', 'taxdisk.ini'), encoding='utf-8')
    return c['DISK']


def decrypt(body):  # data=<url-encoded Base64 of DES-CBC(key = IV = InvcData, PKCS7)>
    s = parse_qs(body.decode())['data'][0].replace(' ', '+')
    return unpad(DES.new(b'InvcData', DES.MODE_CBC, b'InvcData').decrypt(base64.b64decode(s)), 8).decode()


def fnv(s):  # FNV-1a 64-bit, as 16 lowercase hex digits
    h = 14695981039346656037
    for b in s.encode():
        h = (h ^ b) * 1099511628211 & 0xFFFFFFFFFFFFFFFF
    return '%016x' % h


def js(o):
    return json.dumps(o, ensure_ascii=False)


def table(rows, tbody=False):  # every row a <tr> of <td>s, directly inside <table> (or its <tbody>)
    t = ''.join('<tr>' + ''.join('<td>%s</td>' % c for c in r) + '</tr>' for r in rows)
    return '<html><body><table>%s</table></body></html>' % ('<tbody>%s</tbody>' % t if tbody else t)


NONE = '<html><body>未查询到有效的数据</body></html>'
# line numbers of the statements' items that the program reads (row = line + 2 header rows)
FORMS = {'lrb': ('利润表', {1: '营业收入', 16: '营业利润', 19: '利润总额', 21: '净利润', 24: '其他综合收益的税后净额', 34: '综合收益总额'}),
         'zcfzb': ('资产负债表', {15: '流动资产合计', 34: '非流动资产合计', 35: '资产总计'})}


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        self.body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        u = urlsplit(self.path)
        code, text, *hdr = self.answer(u.path, parse_qs(u.query))
        b = text.encode()
        self.send_response(code)
        self.send_header('Content-Type', ('text/html' if text[0] == '<' else 'application/json' if text[0] in '{[' else 'text/plain') + '; charset=utf-8')
        self.send_header('Content-Length', str(len(b)))
        for h in hdr:
            self.send_header('Set-Cookie', h)
        self.end_headers()
        self.wfile.write(b)


class Collect(Handler):  # decrypts each upload, checks it is a record the program builds, keeps it
    def answer(self, path, q):
        if path != '/fpcj':
            return 404, 'no such page'
        try:
            x = decrypt(self.body)
            r = ET.fromstring(x.encode())
            t, qysh = int(r.findtext('Type', '')), r.findtext('Qysh', '').strip()
            if not qysh or not (r.tag == 'Fpxx' and (t in (1, 2) and r.find('Fp') is not None or t == 4)
                                or r.tag == 'NSRXX' and 31 <= t <= 36):
                raise ValueError('not an upload the program makes: %s type %s' % (r.tag, t))
        except Exception as e:
            print('fpcj: rejected: %r' % e, file=sys.stderr)
            return 200, '{"result":"0"}'
        with LOCK, open(os.path.join(VAR, 'received.jsonl'), 'a', encoding='utf-8') as f:
            f.write(js({'type': t, 'qysh': qysh, 'xml': x}) + '\n')
        return 200, '{"result":"1"}'


class Service(Handler):  # authorization query and invoice web service
    def answer(self, path, q):
        op = path.rsplit('/', 1)[-1]
        if not path.startswith('/YdWxFw/qqsj/') or op not in ('querySqm.action', 'queryFpxx.action', 'queryJxfp.action'):
            return 404, js({'code': '404', 'msg': 'no such service'})
        try:
            j = json.loads(decrypt(self.body))
        except Exception as e:
            print('%s: cannot read request: %r' % (op, e), file=sys.stderr)
            return 200, js({'code': '003', 'msg': '请求无法解密'})
        d, k = data(), disk()
        if j.get('qysh') != k['tax']:
            return 200, js({'code': '001', 'msg': '税号未注册'})
        if op == 'querySqm.action':
            return 200, js({'code': '000', 'data': d['sqm']})
        if j.get('zsmm') != k['password'] or op == 'queryFpxx.action' and j.get('token') != d['sqm']['token']:
            return 200, js({'code': '002', 'msg': '证书密码或令牌错误'})
        if op == 'queryFpxx.action':
            return 200, js({'code': '000', 'data': [f for f in d['web'] if f['FPZL'] == j.get('fplx')
                                                    and j.get('ksrq', '') <= f['KPRQ'][:10] < j.get('jzrq', '')]})
        fs = sorted((f for f in d['jx'] if f['KPRQ'] >= j.get('rqq', '')), key=lambda f: f['KPRQ'])
        p = max(int(j.get('page') or 1), 1)
        return 200, js({'code': '000', 'data': {'fpxx': fs[p * 100 - 100:p * 100], 'mx': '1',
                                                'continue': '1' if len(fs) > p * 100 else '0'}})


class Site(Handler):  # the tax bureau's site: certificate login, then the pages the program reads
    def answer(self, path, q):
        q.update(parse_qs(self.body.decode('utf-8', 'replace')))
        g = lambda n: (q.get(n) or [''])[0]
        d, k = data(), disk()
        s, tax = d['site'], k['tax']
        if path == '/EnterpriseDzswjLoginAction.do':
            if g('wsdlOper') == 'preQxrzLogin':  # step 1: clientHello = hex of "<tax>:<unix time>"
                try:
                    t = bytes.fromhex(g('clientHello')).decode().split(':')[0]
                except ValueError:
                    t = None
                if k.get('present') == '1' and t == g('nsrsbh_Cert') == tax:
                    a, r = secrets.token_hex(8), secrets.token_hex(8)
                    PEND[r] = a
                    return 200, js({'key1': '01', 'key2': a, 'key3': r})
                return 200, js({'key1': '02', 'key2': '', 'key3': '未检测到税号' + g('nsrsbh_Cert') + '的证书'})
            a = PEND.pop(g('serverRandom'), None)  # step 2: clientAuthCode = FNV-1a(key2 + ":" + password)
            if a is None:
                return 403, '登录已过期'
            if g('clientAuthCode') != fnv(a + ':' + k['password']):
                return 403, '证书密码错误'
            sid = secrets.token_hex(16)
            SESS.add(sid)
            return 200, table([[n, t, '<span><a>%s</a></span>' % z] for n, t, z in s['rw']], True), 'JSESSIONID=%s; Path=/' % sid
        cookies = dict(c.strip().split('=', 1) for c in self.headers.get('Cookie', '').split(';') if '=' in c)
        if cookies.get('JSESSIONID') not in SESS:
            return 403, '未登录'
        if path == '/EnterpriseWsswjIndexAction.do':
            return 200, table([['纳税人识别号', tax, '纳税人名称', s['mc'], '纳税人状态', s['zt']]]
                              + [[r, n, '身份证件号码', i, '移动电话', m] for r, n, i, m in s['lxr']]
                              + [['生产经营地址', s['scjydz'], '注册地址', s['zcdz'], '联系电话', s['dh']],
                                 ['行业', s['hy'], '纳税信用等级', s['xydj'], '', ''],
                                 ['登记注册类型', s['djlx'], '登记日期', s['djrq'], '', ''],
                                 ['首次开票日期', s['kprq'], '主管税务机关', s['swjg'], '', '']])
        if path == '/NsxypjCxAction.do':
            return 200, table([['序号', '纳税人识别号', '纳税人名称', '评价级别', '评价年度', '评价得分']]
                              + [[i + 1, tax, s['mc'], jb, y, '<a>%s</a>' % df] for i, (y, jb, df) in enumerate(s['pj'])])
        if path == '/Nsrzgrdxx':
            return 200, table([['序号', '纳税人资格', '有效期起']] + [[i + 1] + r for i, r in enumerate(s['zg'])])
        if path in ('/wdyjskAction.do', '/wdwjskAction.do'):  # levied items paid / owed, of the month asked
            paid = path == '/wdyjskAction.do'
            rs = [x for x in s['yj' if paid else 'wj'] if g('skssqq') <= x['q'] <= g('skssqz')]
            if not rs:
                return 200, NONE
            if paid:
                return 200, table([['序号', '征收项目', '征收品目', '计税依据', '税率', '实缴金额', '税务机关', '所属期起', '所属期止', '缴款日期', '款项种类']]
                                  + [[i + 1, x['zsxm'], x['zspm'], x['jsje'], x['sl'], x['sjje'], s['swjg'], x['q'], x['z'], x['jkrq'], x['kszl']] for i, x in enumerate(rs)])
            return 200, table([['序号', '计税依据', '征收项目', '欠缴税额', '所属期起', '所属期止', '缴款期限', '款项种类']]
                              + [[i + 1, x['jsje'], x['zsxm'], x['qjse'], x['q'], x['z'], x['jkqx'], x['kszl']] for i, x in enumerate(rs)])
        if path == '/SswfxwdjcxAction.do':  # violations registered in the year asked
            rs = [x for x in s['wf'] if x['djrq'][:4] == g('ndsj')]
            if not rs:
                return 200, NONE
            return 200, table([['税收违法行为登记信息'], ['年度', g('ndsj')],
                               ['序号', '违法行为编号', '纳税人识别号', '手段代码', '违法类型', '违法手段', '违法事实', '处罚日期', '处罚金额', '处理状态', '登记日期']]
                              + [[i + 1, x['bh'], tax, x['sddm'], x['lx'], x['sd'], x['ss'], '', '', x['zt'], x['djrq']] for i, x in enumerate(rs)])
        if path == '/queryHistoryAction.do':  # statements filed in month sbyf (yyyyMM)
            rs = [b for b in s['bb'] if b['sbrq'][:7].replace('-', '') == g('sbyf')]
            cn = lambda x: '%s年%s月%s日' % tuple(x.split('-'))
            return 200, table([['申报信息查询'], ['申报月份', g('sbyf')], ['序号', '报表名称', '所属期', '申报状态', '申报方式', '申报日期']]
                              + [[i + 1, '财务报表-' + FORMS[b['lx']][0], cn(b['q']) + '至' + cn(b['z']), '申报成功', '网上申报', b['sbrq']]
                                 for i, b in enumerate(rs)])
        if path == '/Sb_Cwbb_2016_Action.do':  # one statement, chosen by report name and period
            lx = 'lrb' if 'LRB' in g('reportname') else 'zcfzb'
            rs = [b for b in s['bb'] if b['lx'] == lx and b['q'].replace('-', '') == g('sssq_q') and b['z'].replace('-', '') == g('sssq_z')]
            if not rs:
                return 200, NONE
            name, lines = FORMS[lx]
            return 200, table([[name], ['所属期', rs[0]['q'] + '至' + rs[0]['z']],
                               ['行次', '项目'] + (['本期金额', '上期金额'] if lx == 'lrb' else ['期末余额', '年初余额'])]
                              + [[i, lines.get(i, '')] + rs[0]['km'].get(lines.get(i), ['', '']) for i in range(1, max(lines) + 1)])
        return 404, 'no such page'


def main():
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(os.path.join(VAR, 'tls', 'site.crt'), os.path.join(VAR, 'tls', 'site.key'))
    servers = [ThreadingHTTPServer(('127.0.0.1', p), h) for p, h in ((8088, Collect), (6086, Service), (443, Site))]
    servers[2].socket = ctx.wrap_socket(servers[2].socket, server_side=True)
    for s in servers[:2]:
        threading.Thread(target=s.serve_forever, daemon=True).start()
    servers[2].serve_forever()


if __name__ == '__main__':
    main()
