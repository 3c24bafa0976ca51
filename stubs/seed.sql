-- Seed of the stand-in clan site's database, matching stubs/xboxlive.json:
-- Hunter One has new unlocks in Alpha Quest (held with 3 of its 4 achievements) and in Beta Racer (not held);
-- Steady Two's gamerscore is already right and his picture is to scan; Ghost Three is unknown to Xbox Live.
INSERT INTO player VALUES (1, 'Hunter One', 10, 0), (2, 'Steady Two', 100, 1), (3, 'Ghost Three', 0, 0);
INSERT INTO game VALUES (559, 'Alpha Quest', 'box/1111111111.jpg', '1111111111', 3),
                        (560, 'Gamma Arena', 'box/1333333333.jpg', '1333333333', 2);
INSERT INTO achievement VALUES (1, 559, 1, 'First Steps', 'Finish the first level.', 'tile/1111111111/1.jpg'),
                               (2, 559, 2, 'Collector', 'Find every gem.', 'tile/1111111111/2.jpg'),
                               (3, 559, 3, 'Succès secret', 'Ce succès est secret. Vous devez le déverrouiller pour en savoir plus.', 'img/secret.jpg'),
                               (4, 560, 1, 'Gladiator', 'Win a match.', 'tile/1333333333/1.jpg'),
                               (5, 560, 2, 'Champion', 'Win the cup.', 'tile/1333333333/2.jpg');
INSERT INTO unlocked VALUES (1, 1, 10, '2012-03-01'), (2, 4, 50, '2012-02-10'), (2, 5, 50, '2012-02-11');
