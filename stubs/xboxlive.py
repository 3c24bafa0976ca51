"""Stand-in for Xbox Live (live.xbox.com) and its sign-in page (login.live.com/login.srf).
Renders, from xboxlive.json beside this file, a gamertag's activity page and a title's details page
in the markup that Scan, AddGame and Extract read (with no achievements data for a title that has none),
and serves blank.jpg for every picture they link to.
Usage: python3 xboxlive.py PORT"""
import html, json, os
from stand import Handler, serve
from urllib.parse import urlsplit, parse_qs

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = json.load(open(os.path.join(HERE, "xboxlive.json"), encoding="utf-8"))
GAMES, PLAYERS = DATA["games"], DATA["players"]


def gamerscore(gamertag):
    return sum(achievement["Score"] for msid, earned in PLAYERS[gamertag].items()
               for achievement in GAMES[msid]["Achievements"] if str(achievement["Id"]) in earned)


def activity(site, gamertag):
    page = ["<HTML><BODY><UL class=activity>",
            "<LI class=header><H2>%s</H2>" % html.escape(gamertag),
            '<A href="#"><IMG class=gamerpic alt="" src="%s/img/gamer/%s.jpg"> </A>' % (site, gamertag.replace(" ", "%20")),
            "<DIV class=stat>%d</DIV></LI>" % gamerscore(gamertag)]
    for msid, earned in PLAYERS[gamertag].items():
        game = GAMES[msid]
        page += ['<LI class="game %s"><A href="/fr-FR/Activity/Details?titleId=%s"><IMG class=boxart src="%s/img/box/%s.jpg"></A>'
                 % (msid, msid, site, msid),
                 "<H3><A class=gameTitle href=\"/fr-FR/Activity/Details?titleId=%s\">%s</A></H3>" % (msid, html.escape(game["Name"])),
                 "<DIV class=achievement><SPAN>%d</SPAN>/<SPAN>%d</SPAN></DIV></LI>" % (len(earned), len(game["Achievements"]))]
    return "\n".join(page + ["</UL></BODY></HTML>"])


def details(site, msid, gamertag):
    page = ["<HTML><BODY><DIV id=details></DIV>", "<SCRIPT>"]
    earned, achievements = PLAYERS[gamertag].get(msid), GAMES[msid]["Achievements"]
    if earned is not None and achievements:
        player = {"Gamertag": gamertag, "Gamerpic": "%s/img/gamer/%s.jpg" % (site, gamertag.replace(" ", "%20")),
                  "Gamerscore": gamerscore(gamertag), "GameCount": len(PLAYERS[gamertag]),
                  "PercentComplete": 100 * len(earned) // len(achievements)}
        listed = [dict(achievement, TileUrl="%s/img/tile/%s/%d.jpg" % (site, msid, achievement["Id"]),
                       EarnDates={tag: games[msid][str(achievement["Id"])] for tag, games in PLAYERS.items()
                                  if str(achievement["Id"]) in games.get(msid, {})})
                  for achievement in achievements]
        page.append("broker.publish(routes.activity.details.load, %s);"
                    % json.dumps({"Players": [player], "Achievements": listed}, ensure_ascii=False))
    return "\n".join(page + ["</SCRIPT></BODY></HTML>"])


class Pages(Handler):
    def do_GET(self):
        url = urlsplit(self.path)
        query = {name: values[0] for name, values in parse_qs(url.query).items()}
        site = "http://" + self.headers["Host"]
        gamertag = query.get("compareTo")
        if url.path.startswith("/img/"):
            self.reply(200, open(os.path.join(HERE, "blank.jpg"), "rb").read(), "image/jpeg")
        elif url.path == "/login.srf":
            self.reply(200, b"<HTML><BODY><H1>Please sign in</H1><FORM method=post></FORM></BODY></HTML>")
        elif url.path == "/fr-FR/Activity" and gamertag in PLAYERS:
            self.reply(200, activity(site, gamertag).encode("utf-8"))
        elif url.path == "/fr-FR/Activity/Details" and gamertag in PLAYERS and query.get("titleId") in GAMES:
            self.reply(200, details(site, query["titleId"], gamertag).encode("utf-8"))
        else:
            self.reply(404, b"<HTML><BODY>Not found</BODY></HTML>")


serve(Pages)
